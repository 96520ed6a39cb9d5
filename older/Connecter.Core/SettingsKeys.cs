/*
 * Numeric ushort keys for settings, matching the ushort key parameters of ISettingsProvider and
 * ISettingsManager. The number, not the name, identifies a setting, and no two constants here
 * share a value. Being const, values are compiled into callers, so a change means recompiling
 * them. Most keys are small numbers, while a few sit at 2001 to 2006 and 4003.
 */
namespace Connecter
{
	public static class SettingsKeys
	{
		#region Window layout (both)

		/// <summary>
		/// This region name appears twice; the second block of layout keys starts at 29.
		/// </summary>
		public const ushort LastWindowPosX = 2;

		public const ushort LastWindowPosY = 3;

		public const ushort LastWindowSizeX = 4;

		public const ushort LastWindowSizeY = 5;

		public const ushort LastWindowLeftContainerSizeX = 6;

		public const ushort LastWindowRightContainerSizeX = 7;

		/// <summary>
		/// Grouped with window layout though named for a directory; ISettingsManager exposes a
		/// DirectoryPath of the same name.
		/// </summary>
		public const ushort IntegrationBufferDirectory = 9;

		#endregion


		#region Filters

		public const ushort LastActiveItemsFilters = 12;

		public const ushort LastActiveSearchFiltersString = 14;

		public const ushort LastGalleryThumbnailWidth = 15;

		#endregion


		#region Filename

		public const ushort GlobalFolderNamesIgnoreList = 16;

		public const ushort GlobalFileTypesList = 17;

		#endregion


		#region Tree View

		public const ushort ShowHiddenFolders = 18;

		public const ushort ShowOnlyStarredFolders = 19;

		public const ushort ShowOnlyStarredProducts = 20;

		#endregion


		#region Repository updates

		public const ushort ProductUpdatesCheckInterval = 21;

		#endregion


		#region File type listing

		public const ushort DefaultModelFileTypes = 22;

		public const ushort DefaultMaterialFileTypes = 23;

		public const ushort DefaultImageFileTypes = 24;

		public const ushort OtherFileTypes = 25;

		#endregion


		/// <summary>
		/// Sits outside any region; its siblings GroupByVersion and GroupByRenderer use 35 and 36.
		/// </summary>
		public const ushort GroupByTypeWhenArrangingItems = 26;


		#region Partnership

		public const ushort AllowAnalytics = 27;

		#endregion


		#region Workspaces

		public const ushort RecentWorkspaces = 28;

		#endregion


		#region Window layout (both)

		public const ushort ShowProductsPanel = 29;

		public const ushort ShowFoldersPanel = 30;
		
		public const ushort ShowTagsPanel = 31;

		public const ushort WindowStateMaximized = 32;

		public const ushort NormalWidth = 33;

		public const ushort NormalHeight = 34;

		public const ushort GroupByVersionWhenArrangingItems = 35;

		public const ushort GroupByRendererWhenArrangingItems = 36;

		public const ushort ShowDetailsPanel = 37;

		public const ushort RepositoriesRowHeight = 38;
		
		public const ushort CategoriesRowHeight = 39;

		#endregion

		/// <summary>
		/// First of the 2001 to 2006 block, whose keys are interleaved in the source with small
		/// keys; 2004 to 2006 appear further down.
		/// </summary>
		public const ushort LastActiveRepository = 2001;

		public const ushort LastActiveTags = 2002;

		public const ushort LastAdditionalFiltersOptions = 2003;

		#region Dialog and messages

		public const ushort DontShowWhatsNew = 41;

		public const ushort DontShowExitConfirmation = 42;

		public const ushort WhatsNewVersion = 44;

        #endregion


        public const ushort ShowMissingFilesFriendlyState = 45;

		public const ushort ShowSampleProducts = 46;

		public const ushort ItemThumbnailsMaxSize = 47;

		public const ushort ItemThumbnailsMinSize = 48;

		public const ushort CustomModelFileTypes = 49;

		public const ushort CustomMaterialFileTypes = 50;

		public const ushort CustomImageFileTypes = 51;

		public const ushort LastProccessedTeamworkEventID = 2004;

		public const ushort LastWorkspaceEventsCleanupDateSettingKey = 2005;

		public const ushort PendingWorkspaceEventHandlersIDs = 2006;

        public const ushort TagsSortMode = 52;

        public const ushort LastIntersectTagsValue = 53;

        public const ushort ShowLightboxTooltip = 54;

        public const ushort StackingSettings = 56;

        public const ushort MEFWindowSettings = 57;

        public const ushort AddPreviewsSettings = 58;

        public const ushort TagsTreeViewMode = 59;

        /// <summary>
        /// 60 is the largest of the small keys.
        /// </summary>
        public const ushort LastActiveSorter = 60;

        #region Web Products

        /// <summary>
        /// 4003 is the only key in the 4000 range.
        /// </summary>
        public const ushort LastActiveWebCategory = 4003;

        #endregion

    }
}
