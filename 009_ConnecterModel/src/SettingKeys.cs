namespace Connecter.Model
{
    /// <summary>
    /// Keys of the application settings that SettingsManager reads and writes (in the
    /// application settings file, or in the registry for the integration buffer folder). Each key
    /// has its own number.
    /// </summary>
    internal enum SettingKeys : ushort
    {
        IntegrationBufferDir = 1,
        LastWindowPosX = 2,
        LastWindowPosY = 3,
        LastWindowSizeX = 4,
        LastWindowSizeY = 5,
        LastWindowLeftContainerSizeX = 6,
        LastWindowRightContainerSizeX = 7,
        LastGalleryThumbnailWidth = 8,
        NormalWidth = 9,
        NormalHeight = 10,
        RepositoriesRowHeight = 11,
        ProductivityPanelRowHeight = 12,
        LastActiveItemsFilters = 13,
        TagsSortMode = 14,
        TagsTreeViewMode = 15,
        GroupByTypeWhenArrangingItems = 16,
        GroupByVersionWhenArrangingItems = 17,
        GroupByRendererWhenArrangingItems = 18,
        GlobalFolderNamesIgnoreList = 19,
        LastIntersectTagsValue = 20,
        DontShowExitConfirmation = 21,
        DontShowWhatsNew = 22,
        ShowHiddenFolders = 23,
        ShowOnlyStarredFolders = 24,
        ShowOnlyStarredProducts = 25,
        ShowProductsPanel = 26,
        ShowMaterialsBuilderPanel = 27,
        ShowFoldersPanel = 28,
        ShowProductivityPanel = 29,
        ShowItemDetails = 30,
        WindowStateMaximized = 31,
        ProductUpdatesCheckInterval = 32,
        WhatsNewVersion = 33,
        AllowAnalytics = 34,
        ShowSampleProducts = 35,
        ShowMissingFilesFriendlyState = 36,
        ItemThumbnailsMaxSize = 37,
        ItemThumbnailsMinSize = 38,
        StackItems = 39,
        PreviewsPanel = 40,
        LastActiveSorterOrder = 41,
        LastSearchTags = 42,
        AdobeUXPToolLocation = 43,
        BlenderExecutablePath = 44,
        SubstanceLibraryLocation = 45,
    }
}
