/*
 * Central settings contract. Initialize takes five directory paths, and InitializeActiveWorkspace
 * takes the workspace to use. Typed properties expose workspace, directories, window layout, view
 * toggles and limits, many with a same-named constant in SettingsKeys. Arbitrary keyed objects go
 * through the generic JSON methods, and SettingChanged reports changes.
 */
using Connecter.IO;

namespace Connecter
{
	public interface ISettingsManager
    {
        /// <summary>
        /// The directories come in as plain strings, while the Directories region exposes
        /// DirectoryPath values.
        /// </summary>
        void Initialize(string applicationDataDir, string defaultUserDataDirectory, string pluginsDataDir, string logsDir, string libDir);

        void InitializeActiveWorkspace(IWorkspace workspace);

        /// <summary>
        /// Keys are ushort, the same type as the SettingsKeys constants.
        /// </summary>
        bool SettingExists(ushort settingKey);

        event SettingChangedEventHandler SettingChanged;

        #region Workspace

        IWorkspace ActiveWorkspace { get; }

        ImageStorageMode ImageStorageMode { get; }

        /// <summary>
        /// The only settable Workspace member; ActiveWorkspace is read-only here, and
        /// InitializeActiveWorkspace is the member that takes an IWorkspace.
        /// </summary>
        IWebProductsWorkspace ActiveWebProductsWorkspace { get; set; }

        #endregion

        #region Directories

        DirectoryPath LocalPersonalDataDirectory { get; }

        DirectoryPath LocalTeamworkDataDirectory { get; }
        
        DirectoryPath ApplicationDataDirectory { get; }

        DirectoryPath ComponentsDataDirectory { get; }

        DirectoryPath LogsDirectory { get; }

        DirectoryPath LibDirectory { get; }

        DirectoryPath TemporaryDataDirectory { get; }

        DirectoryPath PluginsDataDirectory { get; }

        DirectoryPath IntegrationBufferDirectory { get; }
        
        #endregion

        #region Window
        
        /// <summary>
        /// The two minimums are read-only, unlike the last-position, size and layout values below,
        /// which can be written.
        /// </summary>
        double MinWindowWidth { get; }

        double MinWindowHeight { get; }

        double LastWindowPosX { get; set; }

        double LastWindowPosY { get; set; }

        double LastWindowSizeX { get; set; }

        double LastWindowSizeY { get; set; }

        double LastWindowLeftContainerSizeX { get; set; }

        double LastWindowRightContainerSizeX { get; set; }

        double LastGalleryThumbnailWidth { get; set; }

        double NormalWidth { get; set; }

        double NormalHeight { get; set; }

        double RepositoriesRowHeight { get; set; }

        double CategoriesRowHeight { get; set; }

        string LastActiveItemsFilters { get; set; }

        LastActiveSorterSetting LastActiveSorter { get; set; }

        bool GroupByTypeWhenArrangingItems { get; set; }

        bool GroupByVersionWhenArrangingItems { get; set; }

        bool GroupByRendererWhenArrangingItems { get; set; }

        TagsSortMode TagsSortMode { get; set; }

        TagsTreeViewMode TagsTreeViewMode { get; set; }

        bool DontShowExitConfirmation { get; set; }

        bool DontShowWhatsNew { get; set; }

        bool ShowHiddenFolders { get; set; }

        bool ShowOnlyStarredFolders { get; set; }

        bool ShowOnlyStarredProducts { get; set; }

        bool ShowProductsPanel { get; set; }

        bool ShowFoldersPanel { get; set; }

        bool ShowTagsPanel { get; set; }

        bool ShowDetailsPanel { get; set; }

        bool WindowStateMaximized { get; set; }

        int ProductUpdatesCheckInterval { get; set; }

        int WhatsNewVersion { get; set; }

        bool ShowMissingFilesFriendlyState { get; set; }

        bool LastIntersectTagsValue { get; set; }

        bool ShowLightboxTooltip { get; set; }

        StackingSettings StackingSettings { get; set; }

        #endregion
        
        #region From file name settings

        string GlobalFolderNamesIgnoreList { get; set; }

        #endregion

        #region Analytics / Telemetry

        bool AllowAnalytics { get; set; }

        #endregion
        
        #region Navigation settings

        int MaxNavigationActionsCount { get; }

        #endregion

	    DirectoryPath SampleProductsDirectory { get; }

	    bool ShowSampleProducts { get; set; }

	    int ItemThumbnailsMaxSize { get; set; }

	    int ItemThumbnailsMinSize { get; set; }

        /// <summary>
        /// T is restricted to classes, so both defaultValueIfNotFound and the returned value may be
        /// null; the key is the same ushort used by SettingExists.
        /// </summary>
        T TryGetSettingValueJSON<T>(ushort settingKey, T defaultValueIfNotFound)
            where T : class;

        /// <summary>
        /// Write counterpart of TryGetSettingValueJSON, with the same class constraint on T.
        /// </summary>
        void SetSettingValueJSON<T>(ushort settingKey, T value) where T : class;

	    /// <summary>
	    /// Takes the same ushort key; SettingExists reports whether a key is present.
	    /// </summary>
	    void RemoveSetting(ushort settingKey);
    }
}
