/*
 * Reads and writes the image-differences viewer settings as JSON through a component settings
 * store. Initialize passes that store the fixed component name.
 */
using Connecter.Common;

namespace Connecter.ViewModels.ImageDifferencesViewer
{
    internal class ImageDifferencesViewerSettingsProvider
    {
        private const string ComponentName = "ImagesComparer";

        private readonly IComponentSettingsProvider mComponentSettingsProvider;

        public ImageDifferencesViewerSettings ImageDifferencesViewerSettings
        {
            get
            {
                // The getter and setter use the same key. When no stored value is returned, a
                // freshly constructed default settings object is used instead.
                return mComponentSettingsProvider.TryGetSettingValueJSON(2,
                    () => new ImageDifferencesViewerSettings());
            }

            set
            {
                mComponentSettingsProvider.SetSettingValueJSON(2, value);
            }
        }

        public ImageDifferencesViewerSettingsProvider(IComponentSettingsProvider componentSettingsProvider)
        {
            mComponentSettingsProvider = componentSettingsProvider;
        }

        public void Initialize()
        {
            mComponentSettingsProvider.Initialize(ComponentName);
        }
    }
}
