using Connecter.IO;
using System;

namespace Connecter
{
    /// <summary>
    /// A service that manages the application settings
    /// </summary>
    public interface ISettingsManager
    {
        /// <summary>
        /// Initializes the Settings Manager service.
        /// </summary>
        /// <param name="applicationDataDir">The application directory where all the application settings will be stored</param>
        /// <param name="defaultUserDataDirectory">The application directory where all the personal assets are stored</param>
        /// <param name="pluginsDataDir">The application directory where all the plugins data is stored</param>
        /// <param name="logsDir">The application directory where all the logger output is stored</param>
        /// <param name="libDir">The application directory where all the static files used throughout the app are stored (Exe, Dll, Gif...)</param>
        void Initialize(string applicationDataDir, string defaultUserDataDirectory, string pluginsDataDir, string logsDir, string libDir);

        /// <summary>
        /// Initializes all the properties that depend on the currently active workspace. This method needs to be called after a
        /// workspace is opened or created
        /// </summary>
        void InitializeActiveWorkspace(IWorkspace workspace);

        /// <summary>
        /// Checks if a setting is saved in the application settings
        /// </summary>
        /// <param name="settingKey">The key of the setting</param>
        bool SettingExists(ushort settingKey);

        /// <summary>
        /// An event that is triggered when a setting changes value
        /// </summary>
        event SettingChangedEventHandler SettingChanged;

        /// <summary>
        /// The workspace that is currently active
        /// </summary>
        IWorkspace ActiveWorkspace { get; }

        /// <summary>
        /// The mode that will be used to add images (whether to store the full preview or not).
        /// </summary>
        ImageStorageMode ImageStorageMode { get; }

        /// <summary>
        /// The web products workspace that is currently active. Can be null if there is no active web products workspace.
        /// </summary>
        IWebProductsWorkspace ActiveWebProductsWorkspace { get; set; }

        /// <summary>
        /// The application directory where the personal assets are stored
        /// </summary>
        DirectoryPath LocalPersonalDataDirectory { get; }

        /// <summary>
        /// The application directory where the teamwork assets are stored
        /// </summary>
        DirectoryPath LocalTeamworkDataDirectory { get; }

        /// <summary>
        /// The application directory where all the application settings are stored
        /// </summary>
        DirectoryPath ApplicationDataDirectory { get; }

        /// <summary>
        /// The application directory where the components data is stored
        /// </summary>
        DirectoryPath ComponentsDataDirectory { get; }

        /// <summary>
        /// The application directory where the logs are stored
        /// </summary>
        DirectoryPath LogsDirectory { get; }

        /// <summary>
        /// The application directory where the static files are stored
        /// </summary>
        DirectoryPath LibDirectory { get; }

        /// <summary>
        /// The directory where archives will be opened and thumbnails generated
        /// </summary>
        DirectoryPath TemporaryDataDirectory { get; }

        /// <summary>
        /// The directory where all the plugins settings are stored
        /// </summary>
        DirectoryPath PluginsDataDirectory { get; }

        /// <summary>
        /// The directory where the external programs copy the items they import from the application
        /// </summary>
        DirectoryPath IntegrationBufferDirectory { get; }

        /// <summary>
        /// The application minimum possible width of the main window
        /// </summary>
        double MinWindowWidth { get; }

        /// <summary>
        /// The application minimum possible height of the main window
        /// </summary>
        double MinWindowHeight { get; }

        /// <summary>
        /// The last position on the X axis of the window
        /// </summary>
        double LastWindowPosX { get; set; }

        /// <summary>
        /// The last position on the Y axis of the window
        /// </summary>
        double LastWindowPosY { get; set; }

        /// <summary>
        /// The last window width
        /// </summary>
        double LastWindowSizeX { get; set; }

        /// <summary>
        /// The last window height
        /// </summary>
        double LastWindowSizeY { get; set; }

        /// <summary>
        /// The last width of the left collapsible container
        /// </summary>
        double LastWindowLeftContainerSizeX { get; set; }

        /// <summary>
        /// The last width of the right collapsible container
        /// </summary>
        double LastWindowRightContainerSizeX { get; set; }

        /// <summary>
        /// The last width of the gallery thumbnails
        /// </summary>
        double LastGalleryThumbnailWidth { get; set; }

        /// <summary>
        /// The normal width state of the window
        /// </summary>
        double NormalWidth { get; set; }

        /// <summary>
        /// The normal height state of the window
        /// </summary>
        double NormalHeight { get; set; }

        /// <summary>
        /// The height of the repositories and collections area from the left side
        /// </summary>
        double RepositoriesRowHeight { get; set; }

        /// <summary>
        /// The height of the productivity panel from the left side
        /// </summary>
        double ProductivityPanelRowHeight { get; set; }

        /// <summary>
        /// A CSV that contains the user's last selected filters for items
        /// </summary>
        string LastActiveItemsFilters { get; set; }

        /// <summary>
        /// The last active sorter that the user selected
        /// </summary>
        LastActiveSorterSetting LastActiveSorter { get; set; }

        /// <summary>
        /// Whether to group items by type or not
        /// </summary>
        bool GroupByTypeWhenArrangingItems { get; set; }

        /// <summary>
        /// Whether to group items by version or not
        /// </summary>
        bool GroupByVersionWhenArrangingItems { get; set; }

        /// <summary>
        /// Whether to group items by renderer or not
        /// </summary>
        bool GroupByRendererWhenArrangingItems { get; set; }

        /// <summary>
        /// The selected sorting mode for tags
        /// </summary>
        TagsSortMode TagsSortMode { get; set; }

        /// <summary>
        /// The mode that the tags are displayed
        /// </summary>
        TagsTreeViewMode TagsTreeViewMode { get; set; }

        /// <summary>
        /// Whether to skip the confirmation when exiting the application
        /// </summary>
        bool DontShowExitConfirmation { get; set; }

        /// <summary>
        /// Whether to show the Whats New notification or not
        /// </summary>
        bool DontShowWhatsNew { get; set; }

        /// <summary>
        /// Whether to show hidden folders or not
        /// </summary>
        bool ShowHiddenFolders { get; set; }

        /// <summary>
        /// Whether to show starred folders only
        /// </summary>
        bool ShowOnlyStarredFolders { get; set; }

        /// <summary>
        /// Whether to show starred products only
        /// </summary>
        bool ShowOnlyStarredProducts { get; set; }

        /// <summary>
        /// Whether to show the products panel or not.
        /// </summary>
        bool ShowProductsPanel { get; set; }

        /// <summary>
        /// Whether to show the material builder panel or not.
        /// </summary>
        bool ShowMaterialBuilderPanel { get; set; }

        /// <summary>
        /// Whether to show the folders panel or not.
        /// </summary>
        bool ShowFoldersPanel { get; set; }

        /// <summary>
        /// Whether to show the productivity panel or not
        /// </summary>
        bool ShowProductivityPanel { get; set; }

        /// <summary>
        /// Whether to show the item details panel or not
        /// </summary>
        bool ShowDetailsPanel { get; set; }

        /// <summary>
        /// Whether the main window state is maximized.
        /// </summary>
        bool WindowStateMaximized { get; set; }

        /// <summary>
        /// In days, the interval between checking for product updates
        /// </summary>
        int ProductUpdatesCheckInterval { get; set; }

        /// <summary>
        /// The latest version of Whats New that has been shown
        /// </summary>
        int WhatsNewVersion { get; set; }

        /// <summary>
        /// Whether to show the missing files friendly state for missing items on a disk
        /// </summary>
        bool ShowMissingFilesFriendlyState { get; set; }

        /// <summary>
        /// The last intersect tags value used by the user
        /// </summary>
        bool LastIntersectTagsValue { get; set; }

        /// <summary>
        /// The stacking settings for the current workspace
        /// </summary>
        StackingSettings StackingSettings { get; set; }
        
        /// <summary>
        /// The preview panel settings for the current workspace
        /// </summary>
        PreviewsPanelSettings PreviewsPanelSettings { get; set; }

        /// <summary>
        /// The folder names to ignore when scanning folders
        /// </summary>
        string GlobalFolderNamesIgnoreList { get; set; }

        /// <summary>
        /// Whether to allow the anonymous collection of usage data (analytics).
        /// </summary>
        bool AllowAnalytics { get; set; }

        /// <summary>
        /// The upper limit on how many navigation actions are kept for going back and forward.
        /// </summary>
        int MaxNavigationActionsCount { get; }

        /// <summary>
        /// The directory that holds the sample products shown when sample products are enabled.
        /// </summary>
        DirectoryPath SampleProductsDirectory { get; }

        /// <summary>
        /// Whether to show the sample products or not.
        /// </summary>
        bool ShowSampleProducts { get; set; }
        
        /// <summary>
        /// The largest thumbnail size the user may pick; ItemThumbnailsMaxSize should not exceed
        /// it.
        /// </summary>
        int MaxAllowedThumbnailSize { get; }

        /// <summary>
        /// The smallest thumbnail size the user may pick; ItemThumbnailsMinSize should not go below
        /// it.
        /// </summary>
        int MinAllowedThumbnailSize { get; }

        /// <summary>
        /// The current upper bound for item thumbnail size, kept within the allowed range.
        /// </summary>
        int ItemThumbnailsMaxSize { get; set; }

        /// <summary>
        /// The current lower bound for item thumbnail size, kept within the allowed range.
        /// </summary>
        int ItemThumbnailsMinSize { get; set; }

        /// <summary>
        /// Reads a setting stored as JSON and deserializes it to T, returning the given default
        /// when the key is not stored.
        /// </summary>
        T TryGetSettingValueJSON<T>(ushort settingKey, T defaultValueIfNotFound) where T : class;

        /// <summary>
        /// Same as TryGetSettingValueJSON, but the default is built by the factory, so it is only
        /// created when the key is missing.
        /// </summary>
        T TryGetSettingValueJSON_WithFactoryMethod<T>(ushort settingKey, Func<T> defaultValueIfNotFound) where T: class;
                
        /// <summary>
        /// Serializes the value to JSON and stores it under the given key.
        /// </summary>
        void SetSettingValueJSON<T>(ushort settingKey, T value) where T : class;
                                                
        /// <summary>
        /// Removes the setting with the given key.
        /// </summary>
        void RemoveSetting(ushort settingKey);
    }
}
