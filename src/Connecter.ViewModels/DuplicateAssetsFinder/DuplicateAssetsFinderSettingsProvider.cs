/*
 * Keeps the duplicate finder's window layout and its search settings as JSON through a component
 * settings provider scoped to one component name. Window settings go under key 1 and search
 * settings under key 2. The constructor initializes the provider with that name before any
 * property can reach it. The window settings class supplies defaults and repairs out-of-range
 * values.
 */
using Connecter.Components.DuplicateAssetsFinder;

namespace Connecter.ViewModels.DuplicateAssetsFinder
{
    internal class DuplicateAssetsFinderSettingsProvider
    {
        private const string ComponentName = "DuplicateAssetsFinder";
        private readonly IComponentSettingsProvider mSettingsProvider;

        public DuplicateAssetsFinderWindowSettings DuplicateAssetsFinderWindowSettings
        {
            get { return mSettingsProvider.TryGetSettingValueJSON<DuplicateAssetsFinderWindowSettings>(1); }
            set { mSettingsProvider.SetSettingValueJSON(1, value); }
        }

        public DuplicateAssetsFinderSettings Settings
        {
            get { return mSettingsProvider.TryGetSettingValueJSON<DuplicateAssetsFinderSettings>(2); }
            set { mSettingsProvider.SetSettingValueJSON(2, value); }
        }

        public DuplicateAssetsFinderSettingsProvider(IComponentSettingsProvider settingsProvider)
        {
            mSettingsProvider = settingsProvider;
            // The provider is scoped to the component here, ahead of any read or write through the
            // two properties.
            mSettingsProvider.Initialize(ComponentName);
        }
    }

    public class DuplicateAssetsFinderWindowSettings
    {
        public static DuplicateAssetsFinderWindowSettings Default()
        {
            return new DuplicateAssetsFinderWindowSettings()
            {
                WindowWidth = 1507,
                WindowHeight = 540,
                FileNameCellWidth = 150,
                PathCellWidth= 150
            };
        }

        public int WindowWidth { get; set; }
        public int WindowHeight { get; set; }
        public double FileNameCellWidth { get; set; }
        public double PathCellWidth { get; set; }

        /// <summary>
        /// Each value below 1, including zero and negatives, is reset on its own to the value
        /// Default() uses. For example, WindowHeight 0 becomes 540 while a valid WindowWidth is
        /// left as it is.
        /// </summary>
        public void EnsureValuesAreCorrect() {
            if (WindowWidth < 1)
            {
                WindowWidth = 1507;
            }
            if (WindowHeight < 1)
            {
                WindowHeight = 540;
            }
            if (FileNameCellWidth < 1)
            {
                FileNameCellWidth = 150;
            }
            if (PathCellWidth < 1)
            {
                PathCellWidth = 150;
            }
        }
    }
}
