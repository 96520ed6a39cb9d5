namespace Connecter.Model
{
    /// <summary>
    /// Keys of the application settings that SettingsManager reads and writes (in the
    /// application settings file, or in the registry for the integration buffer folder). Each key
    /// has its own number: the number 003's SettingsKeys gives the same setting (one key space is
    /// shared with the callers of ISettingsManager), the four settings 003 does not name after it.
    /// </summary>
    internal enum SettingKeys : ushort
    {
        IntegrationBufferDir = SettingsKeys.IntegrationBufferDirectory,
        LastWindowPosX = SettingsKeys.LastWindowPosX,
        LastWindowPosY = SettingsKeys.LastWindowPosY,
        LastWindowSizeX = SettingsKeys.LastWindowSizeX,
        LastWindowSizeY = SettingsKeys.LastWindowSizeY,
        LastWindowLeftContainerSizeX = SettingsKeys.LastWindowLeftContainerSizeX,
        LastWindowRightContainerSizeX = SettingsKeys.LastWindowRightContainerSizeX,
        LastGalleryThumbnailWidth = SettingsKeys.LastGalleryThumbnailWidth,
        NormalWidth = SettingsKeys.NormalWidth,
        NormalHeight = SettingsKeys.NormalHeight,
        RepositoriesRowHeight = SettingsKeys.RepositoriesRowHeight,
        ProductivityPanelRowHeight = SettingsKeys.ProductivityPanelRowHeight,
        LastActiveItemsFilters = SettingsKeys.LastActiveItemsFilters,
        TagsSortMode = SettingsKeys.TagsSortMode,
        TagsTreeViewMode = SettingsKeys.TagsTreeViewMode,
        GroupByTypeWhenArrangingItems = SettingsKeys.GroupByTypeWhenArrangingItems,
        GroupByVersionWhenArrangingItems = SettingsKeys.GroupByVersionWhenArrangingItems,
        GroupByRendererWhenArrangingItems = SettingsKeys.GroupByRendererWhenArrangingItems,
        GlobalFolderNamesIgnoreList = SettingsKeys.GlobalFolderNamesIgnoreList,
        LastIntersectTagsValue = SettingsKeys.LastIntersectTagsValue,
        DontShowExitConfirmation = SettingsKeys.DontShowExitConfirmation,
        DontShowWhatsNew = SettingsKeys.DontShowWhatsNew,
        ShowHiddenFolders = SettingsKeys.ShowHiddenFolders,
        ShowOnlyStarredFolders = SettingsKeys.ShowOnlyStarredFolders,
        ShowOnlyStarredProducts = SettingsKeys.ShowOnlyStarredProducts,
        ShowProductsPanel = SettingsKeys.ShowProductsPanel,
        ShowMaterialsBuilderPanel = SettingsKeys.ShowMaterialBuilderPanel,
        ShowFoldersPanel = SettingsKeys.ShowFoldersPanel,
        ShowProductivityPanel = SettingsKeys.ShowProductivityPanel,
        ShowItemDetails = SettingsKeys.ShowDetailsPanel,
        WindowStateMaximized = SettingsKeys.WindowStateMaximized,
        ProductUpdatesCheckInterval = SettingsKeys.ProductUpdatesCheckInterval,
        WhatsNewVersion = SettingsKeys.WhatsNewVersion,
        AllowAnalytics = SettingsKeys.AllowAnalytics,
        ShowSampleProducts = SettingsKeys.ShowSampleProducts,
        ShowMissingFilesFriendlyState = SettingsKeys.ShowMissingFilesFriendlyState,
        ItemThumbnailsMaxSize = SettingsKeys.ItemThumbnailsMaxSize,
        ItemThumbnailsMinSize = SettingsKeys.ItemThumbnailsMinSize,
        StackItems = SettingsKeys.StackingSettings,
        PreviewsPanel = SettingsKeys.PreviewsPanelSettings,
        LastActiveSorterOrder = SettingsKeys.LastActiveSorter,
        LastSearchTags = 69,
        AdobeUXPToolLocation = 70,
        BlenderExecutablePath = 71,
        SubstanceLibraryLocation = 72,
    }
}
