using System;

namespace Connecter
{
    /// <summary>
    /// Numeric keys for stored settings. Changing a value makes existing saved data be read under a
    /// different key.
    /// </summary>
    public static class SettingsKeys
    {
        #region Application settings

        /// <summary>
        /// Application range starts here; the gaps mark numbers that are not used, and reusing them
        /// could read old stored data.
        /// </summary>
        public const UInt16 LastWindowPosX = 2;
        public const UInt16 LastWindowPosY = 3;
        public const UInt16 LastWindowSizeX = 4;
        public const UInt16 LastWindowSizeY = 5;
        public const UInt16 LastWindowLeftContainerSizeX = 6;
        public const UInt16 LastWindowRightContainerSizeX = 7;

        public const UInt16 IntegrationBufferDirectory = 9;

        public const UInt16 LastActiveItemsFilters = 12;
        public const UInt16 LastActiveSearchFiltersString = 14;

        public const UInt16 LastGalleryThumbnailWidth = 15;

        public const UInt16 GlobalFolderNamesIgnoreList = 16;

        public const UInt16 GlobalFileTypesList = 17;
        
        public const UInt16 ShowHiddenFolders = 18;
        public const UInt16 ShowOnlyStarredFolders = 19;
        public const UInt16 ShowOnlyStarredProducts = 20;

        public const UInt16 ProductUpdatesCheckInterval = 21;

        public const UInt16 DefaultModelFileTypes = 22;
        public const UInt16 DefaultMaterialFileTypes = 23;
        public const UInt16 DefaultImageFileTypes = 24;
        public const UInt16 OtherFileTypes = 25;

        public const UInt16 GroupByTypeWhenArrangingItems = 26;
        public const UInt16 AllowAnalytics = 27;
        public const UInt16 RecentWorkspaces = 28;
        public const UInt16 ShowProductsPanel = 29;
        public const UInt16 ShowFoldersPanel = 30;
        public const UInt16 ShowProductivityPanel = 31;

        public const UInt16 WindowStateMaximized = 32;
        public const UInt16 NormalWidth = 33;
        public const UInt16 NormalHeight = 34;
        
        public const UInt16 GroupByVersionWhenArrangingItems = 35;
        public const UInt16 GroupByRendererWhenArrangingItems = 36;

        public const UInt16 ShowDetailsPanel = 37;
        
        public const UInt16 RepositoriesRowHeight = 38;
        public const UInt16 ProductivityPanelRowHeight = 39;
        public const UInt16 TileViewerSettings = 40;

        public const UInt16 DontShowWhatsNew = 41;
        public const UInt16 DontShowExitConfirmation = 42;        
        public const UInt16 WhatsNewVersion = 44;

        public const UInt16 ShowMissingFilesFriendlyState = 45;
        public const UInt16 ShowSampleProducts = 46;

        public const UInt16 ItemThumbnailsMaxSize = 47;
        public const UInt16 ItemThumbnailsMinSize = 48;

        public const UInt16 CustomModelFileTypes = 49;
        public const UInt16 CustomMaterialFileTypes = 50;
        public const UInt16 CustomImageFileTypes = 51;

        public const UInt16 TagsSortMode = 52;
        public const UInt16 LastIntersectTagsValue = 53;

        public const UInt16 StackingSettings = 56;

        public const UInt16 AddPreviewsSettings = 58;

        public const UInt16 TagsTreeViewMode = 59;

        public const UInt16 LastActiveSorter = 60;
        public const UInt16 CreateTagSettings = 61;

        public const UInt16 PreviewsPanelSettings = 62;

        public const UInt16 ShowMaterialBuilderPanel = 63;

        public const UInt16 MaterialBuilderPanelSize = 64;

        public const UInt16 LightboxSettings = 65;
        public const UInt16 VersionControlUserInteractionSettigs = 66;
        public const UInt16 WofklowsSettings = 67;
        public const UInt16 DetailsPanelSettings = 68;

        #endregion

        #region Workspace settings

        /// <summary>
        /// Workspace settings live in the 2000 range.
        /// </summary>
        public const UInt16 LastActiveRepository = 2001;
        public const UInt16 LastActiveTags = 2002;
        public const UInt16 LastAdditionalFiltersOptions = 2003;

        public const UInt16 LastProccessedTeamworkEventID = 2004;
        public const UInt16 LastWorkspaceEventsCleanupDateSettingKey = 2005;

        public const UInt16 PendingWorkspaceEventHandlersIDs = 2006;

        public const UInt16 RecentFolderPaths = 2007;

        public const UInt16 MigrationData = 2009;

        public const UInt16 LastActiveItemCollections = 2008;
        #endregion

        #region User settings

        /// <summary>
        /// User settings live in the 3000 range.
        /// </summary>
        public const UInt16 ItemPreviewWithStudioGeneration_StudiosDirectoryPath = 3001;

        #endregion

        #region SybeLio settings

        /// <summary>
        /// This range starts at 4000.
        /// </summary>
        public const UInt16 LastActiveWebCategory = 4003;

        #endregion
    }
}
