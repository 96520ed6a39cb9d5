/*
 * Holds the small value types that the settings manager exposes: a remembered sorter, stacking
 * flags and a setting-changed argument. It also holds window size minimums and a key-range
 * classifier. ISettingsManagerContract implements the whole ISettingsManager surface with fixed
 * placeholder results, so it shows every member the interface requires. SettingsKeysUtil splits
 * the ushort key space into three ranges: application, workspace and web-products workspace.
 */
using System.Collections.Generic;

namespace Connecter
{
    /// <summary>
    /// Represents the last active gallery sorter.
    /// </summary>
    public class LastActiveSorterSetting
    {
        /// <summary>
        /// Both properties can be set only by the constructor, so an instance cannot change after
        /// it is built.
        /// </summary>
        public string DisplayName { get; private set; }
        public bool IsDescending { get; private set; }

        public LastActiveSorterSetting(string displayName, bool isDescending)
        {
            DisplayName = displayName;
            IsDescending = isDescending;
        }
    }

    /// <summary>
    /// Stacking settings stored as application-level.
    /// </summary>
    public class StackingSettings
    {
        public bool EnableStacking { get; private set; }
        public bool EnableFuzzyMatching { get; private set; }

        public StackingSettings(bool enableStacking, bool enableFuzzyMatching)
        {
            EnableStacking = enableStacking;
            EnableFuzzyMatching = enableFuzzyMatching;
        }

        /// <summary>
        /// Default refers to the same instance as Disabled, so both turn stacking and fuzzy
        /// matching off, and comparing them by reference gives true.
        /// </summary>
        public static readonly StackingSettings Disabled = new StackingSettings(false, false);
        public static readonly StackingSettings Default = Disabled;
    }

    /// <summary>
    /// Abstract and internal, so it cannot be created directly. Each getter returns null, zero,
    /// false or a fixed enum or constant, and each setter and method body ignores its input. The
    /// event is declared but never raised here.
    /// </summary>
    internal abstract class ISettingsManagerContract : ISettingsManager
    {
        public event SettingChangedEventHandler SettingChanged;
        public void Initialize(string applicationDataDir, string defaultUserDataDirectory, string pluginsDataDir, string logsDir, string libDir) { }
        public void InitializeActiveWorkspace(IWorkspace workspace) { }

        public LastActiveSorterSetting LastActiveSorter { get { return null; } set { } }

        public WorkspaceType CurrentApplicationMode { get { return WorkspaceType.Unknown; } }

        public Connecter.IO.DirectoryPath ApplicationDataDirectory { get { return null; } }

        public Connecter.IO.DirectoryPath ComponentsDataDirectory { get { return null; } }

        public Connecter.IO.DirectoryPath TemporaryDataDirectory { get { return null; } }

        public IWorkspace ActiveWorkspace { get { return null; } set { } }

        public ImageStorageMode ImageStorageMode { get { return ImageStorageMode.Default; } }

        public IWebProductsWorkspace ActiveWebProductsWorkspace { get { return null; } set { } }

        public Connecter.IO.DirectoryPath LocalPersonalDataDirectory { get { return null; } }

        public Connecter.IO.DirectoryPath LocalTeamworkDataDirectory { get { return null; } }

        public Connecter.IO.DirectoryPath LogsDirectory { get { return null; } }

        public Connecter.IO.DirectoryPath LibDirectory { get { return null; } }

        public Connecter.IO.DirectoryPath PluginsDataDirectory { get { return null; } }

        public Connecter.IO.DirectoryPath IntegrationBufferDirectory { get { return null; } }

        /// <summary>
        /// The two minimum window values come from SettingsConstants rather than zero, so they
        /// match the real limits.
        /// </summary>
        public double MinWindowWidth { get { return SettingsConstants.MinWindowWidth; } }

        public double MinWindowHeight { get { return SettingsConstants.MinWindowHeight; } }

        public double LastWindowPosX { get { return 0; } set { } }

        public double LastWindowPosY { get { return 0; } set { } }

        public double LastWindowSizeX { get { return 0; } set { } }

        public double LastWindowSizeY { get { return 0; } set { } }

        public double LastWindowLeftContainerSizeX { get { return 0; } set { } }

        public double LastWindowRightContainerSizeX { get { return 0; } set { } }

        public double LastGalleryThumbnailWidth { get { return 0; } set { } }

        public double NormalWidth { get { return 0; } set { } }

        public double NormalHeight { get { return 0; } set { } }

        public double RepositoriesRowHeight { get { return 0; } set { } }

        public double CategoriesRowHeight { get { return 0; } set { } }

        public string LastActiveItemsFilters { get { return null; } set { } }

        public IEnumerable<string> LastActiveRepositoriesAddingFilters { get { return null; } set { } }

        public bool GroupByTypeWhenArrangingItems { get { return false; } set { } }

        public bool GroupByVersionWhenArrangingItems { get { return false; } set { } }

        public bool GroupByRendererWhenArrangingItems { get { return false; } set { } }

        public TagsSortMode TagsSortMode { get { return TagsSortMode.ByNameAscending; } set { } }

        public TagsTreeViewMode TagsTreeViewMode { get { return TagsTreeViewMode.Normal; } set { } }

        public string GlobalFileTypesList { get { return null; } set { } }

        public string GlobalFolderNamesIgnoreList { get { return null; } set { } }

        public bool DontShowExitConfirmation { get { return false; } set { } }

        public bool DontShowWhatsNew { get { return false; } set { } }

        public bool ShowHiddenFolders { get { return false; } set { } }

        public bool ShowOnlyStarredFolders { get { return false; } set { } }

        public bool ShowOnlyStarredProducts { get { return false; } set { } }

        public bool ShowProductsPanel { get { return false; } set { } }

        public bool ShowFoldersPanel { get { return false; } set { } }

        public bool ShowTagsPanel { get { return false; } set { } }

        public bool ShowDetailsPanel { get { return false; } set { } }

        public bool WindowStateMaximized { get { return false; } set { } }

        public long[] SampleProductsIDs { get { return null; } }

        public bool ShowSampleProducts { get { return false; } set { } }

        public int ProductUpdatesCheckInterval { get { return 0; } set { } }

        public bool AllowAnalytics { get { return false; } set { } }

        public int MaxNavigationActionsCount { get { return 0; } }

        public int WhatsNewVersion { get { return 0; } set { } }

        /// <summary>
        /// Reports every key as absent.
        /// </summary>
        public bool SettingExists(ushort settingKey)
        {
            return false;
        }

        public Connecter.IO.DirectoryPath SampleProductsDirectory { get { return null; } }

        public bool ShowMissingFilesFriendlyState { get { return false; } set { } }

        public int ItemThumbnailsMaxSize { get { return 0; } set { } }

        public int ItemThumbnailsMinSize { get { return 0; } set { } }

        public bool LastIntersectTagsValue { get { return false; } set { } }

        public bool ShowLightboxTooltip { get { return false; } set { } }

        public StackingSettings StackingSettings { get { return null; } set { } }

        /// <summary>
        /// Returns null even when a non-null defaultValueIfNotFound is passed.
        /// </summary>
        public T TryGetSettingValueJSON<T>(ushort settingKey, T defaultValueIfNotFound) where T : class
        {
            return null;
        }

        public void SetSettingValueJSON<T>(ushort settingKey, T value) where T : class
        {
        }

        public void RemoveSetting(ushort settingKey)
        {
        }
    }

    /// <summary>
    /// Contains additional information about the changed setting.
    /// </summary>
    public class SettingChangedEventArgs : sybelio.SingleValueEventArgs<ushort>
    {
        /// <summary>
        /// The changed key is carried as the single value of the base event arguments.
        /// </summary>
        public SettingChangedEventArgs(ushort key)
            : base(key)
        {
        }
    }

    /// <summary>
    /// Constants related to the settings.
    /// </summary>
    public static class SettingsConstants
    {
        /// <summary>
        /// These are static readonly rather than const. Callers in other assemblies therefore read
        /// the value at run time instead of copying it in when they are compiled.
        /// </summary>
        public static readonly double MinWindowWidth = 1051;
        public static readonly double MinWindowHeight = 464;
    }

    public static class SettingsKeysUtil
    {
        public static bool IsApplicationSettingKey(ushort key)
        {
            // The ranges do not overlap and together cover every ushort. Key 2000 is an
            // application key, 2001 is the first workspace key, and 4001 is the first web-products
            // key.
            return key <= 2000;
        }

        public static bool IsWorkspaceSettingKey(ushort key)
        {
            return key > 2000 && key <= 4000;
        }

        public static bool IsWebProductsWorkspaceSettingKey(ushort key)
        {
            return key > 4000;
        }
    }
}
