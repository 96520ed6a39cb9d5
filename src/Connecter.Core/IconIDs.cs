/*
 * Holds the string keys used to look up icon resources. They are loosely grouped by feature: item
 * types, filters, file ratings, version control, workspaces and previews panels. Each member is a
 * const, so callers compile the string into their own code; a changed value only reaches other
 * assemblies once they are rebuilt. A constant's name and its string do not always match, and only
 * the string takes part in a lookup. Renaming a constant is therefore harmless, while editing a
 * string points callers at a different resource.
 */
namespace Connecter
{
    /// <summary>
    /// Stores the names of the icons
    /// </summary>
    public static class IconIDs
    {
        /// <summary>
        /// The icons S2 key in the resource dictionary
        /// </summary>
        public const string IconsS2 = "icons_s2";

        /// <summary>
        /// The name drops the Geometry suffix but the string keeps it. The same holds for
        /// GenerateIcon, AssetRatingIcon, SettingsIcon and others below, so read the string rather
        /// than the name when matching a resource.
        /// </summary>
        public const string PreviewStudio = "PreviewStudioIconGeometry";

        public const string GenerateIcon = "GenerateIconGeometry";
        public const string AssetRatingIcon = "AssetRatingIconGeometry";

        public const string SettingsIcon = "SettingsIconGeometry";
        public const string UndoIconGeometry = "UndoIconGeometry";

        public const string CopyFileIcon = "CopyFileIconGeometry";

        public const string CopyFileDottedIcon = "CopyFileDottedIconGeometry";

        public const string ForbiddenSignIcon = "ForbiddenSignIconGeometry";

        /// <summary>
        /// Here the name and the string are identical, as they are for several members below, such
        /// as InfoIconGeometry and FolderIconGeometry.
        /// </summary>
        public const string BackButtonIconGeometry = "BackButtonIconGeometry";

        public const string InfoIconGeometry = "InfoIconGeometry";

        public const string InfoBubbleIconGeometry = "InfoBubbleIconGeometry";

        public const string ItemCollectionsIcon = "ItemCollectionsIconGeometry";

        public const string DownloadIcon = "DownloadIconGeometry";

        public const string AssetTypesIcon = "AssetTypesIconGeometry";

        public const string CloudDownloadIcon = "CloudDownloadIconGeometry";

        public const string EditDescriptionIconGeometry = "EditDescriptionIconGeometry";

        public const string FolderIconGeometry = "FolderIconGeometry";

        public const string NonRootRepositoryIcon = "NonRootRepositoryIconGeometry";

        /// <summary>
        /// The constant is named CloudIconGeometry, but its string is CloudRepositoryIconGeometry.
        /// Lookups use the string, so the resource must carry the longer name.
        /// </summary>
        public const string CloudIconGeometry = "CloudRepositoryIconGeometry";

        /// <summary>
        /// Nine item-type keys follow, one each for model, material, image, video, other, audio,
        /// BIM, CAD and scripts. The block below covers the same nine types with constant names
        /// ending in Geometry.
        /// </summary>
        public const string ModelItemTypeIcon = "ModelItemTypeIcon";

        public const string MaterialItemTypeIcon = "MaterialItemTypeIcon";

        public const string ImageItemTypeIcon = "ImageItemTypeIcon";

        public const string VideoItemTypeIcon = "VideoItemTypeIcon";

        public const string OtherItemTypeIcon = "OtherItemTypeIcon";

        public const string AudioItemTypeIcon = "AudioItemTypeIcon";

        public const string BimItemTypeIcon = "BimItemTypeIcon";

        public const string CadItemTypeIcon = "CadItemTypeIcon";

        public const string ScriptsItemTypeIcon = "ScriptsItemTypeIcon";


        /// <summary>
        /// Its string ends in Drawing rather than Geometry, so it names a resource distinct from
        /// every other key in this class.
        /// </summary>
        public const string ImageItemTypeIconDrawing = "ImageItemTypeIconDrawing";

        public const string ModelItemTypeIconGeometry = "ModelItemTypeIconGeometry";

        public const string MaterialItemTypeIconGeometry = "MaterialItemTypeIconGeometry";

        public const string ImageItemTypeIconGeometry = "ImageItemTypeIcon";

        public const string VideoItemTypeIconGeometry = "VideoItemTypeIconGeometry";

        public const string OtherItemTypeIconGeometry = "OtherItemTypeIconGeometry";

        public const string AudioItemTypeIconGeometry = "AudioItemTypeIconGeometry";

        public const string BimItemTypeIconGeometry = "BimItemTypeIconGeometry";

        public const string CadItemTypeIconGeometry = "CadItemTypeIconGeometry";

        public const string ScriptItemTypeIconGeometry = "ScriptItemTypeIconGeometry";


        public const string ItemDescriptionIcon = "ItemDescriptionIconGeometry";

        public const string DefaultTagIcon = "DefaultTagIconGeometry";

        public const string MessageDialogErrorIcon = "MessageDialogErrorIconGeometry";
        public const string MessageDialogWarningIcon = "MessageDialogWarningIconGeometry";

        public const string NotificationBellIcon = "NotificationBellIconGeometry";

        public const string NotificationBubbleIcon = "NotificationBubbleIconGeometry";

        /// <summary>
        /// The numeric suffix is part of each string, so SearchIconGeometry1 and
        /// SearchIconGeometry2 name two separate resources.
        /// </summary>
        public const string SearchIconGeometry1 = "SearchIconGeometry1";
        public const string SearchIconGeometry2 = "SearchIconGeometry2";

        public const string ReversedSearchIcon = "ReversedSearchIconGeometry";

        public const string SearchPathIcon = "SearchPathIconGeometry";

        public const string FilterIcon = "FilterIconGeometry";

        //ItemFilterIcons

        public const string ModelFilesFilterIcon = "3DFilesFilterIconGeometry";

        /// <summary>
        /// The filter keys continue here for materials, images, videos and other files.
        /// ModelFilesFilterIcon above stands out because its string begins with a digit:
        /// 3DFilesFilterIconGeometry.
        /// </summary>
        public const string MaterialFilesFilterIcon = "MaterialFilesFilterIconGeometry";

        public const string ImageFilesFilterIcon = "ImageFilesFilterIconGeometry";

        public const string VedoFilesFilterIcon = "VideoFilesFilterIconGeometry";

        public const string OtherFilesFilterIcon = "OtherFilesFilterIconGeometry";

        public const string ManageFilesIconGeometry = "ManageFilesIconGeometry";

        public const string MissingItemsFilterIcon = "MissingItemsFilterIconGeometry";

        public const string ByPreviewsFilterIcon = "ByPreviewsFilterIconGeometry";

        public const string RightArrowOnlyIcon = "RightArrowOnlyIconGeometry";

        /// <summary>
        /// The constant name and the string differ; lookups use ArrowGoUpGeometry.
        /// </summary>
        public const string UpArrowIconGeometry = "ArrowGoUpGeometry";

        public const string PlusIcon = "PlusIconGeometry";

        public const string StarIcon = "StarIconGeometry";

        public const string HiddenIcon = "HiddenIconGeometry";

        public const string HiddenAssetIcon = "HiddenAssetIconGeometry";

        public const string SubstanceLogoIcon = "SubstanceLogoIconGeometry";

        public const string UserIcon = "UserIconGeometry";

        public const string FileIconGeometry = "FileIconGeometry";

        public const string WebCatalogsIcon = "WebCatalogsIconGeometry";

        public const string ZoomIcon = "ZoomIconGeometry";

        public const string PlayHollowIcon = "PlayHollowIconGeometry";

        public const string TileIcon = "TileIconGeometry";

        public const string InteractivePreviewIcon = "InteractivePreviewIconGeometry";

        public const string ColorCirclesIcon = "ColorCirclesIconGeometlry";

        public const string ProgressIndicatorIcon = "ProgressIndicatorIconGeometry";

        public const string CheckmarkIcon = "CheckmarkIconGeometry";

        /// <summary>
        /// Named CloseIconGeometry, but the string is CloseIconBigGeometry, and that string is what
        /// a lookup uses.
        /// </summary>
        public const string CloseIconGeometry = "CloseIconBigGeometry";

        public const string ClearIconGeometry = "ClearIconGeometry";

        public const string StackIconGeometry = "StackIconGeometry";

        /// <summary>
        /// In the string, the number is separated by an underscore (StackIconGeometry_2), unlike in
        /// the constant name.
        /// </summary>
        public const string StackIconGeometry2 = "StackIconGeometry_2";


        //File Rating
        public const string OneStarFileRating = "OneStarFileRatingGeometry";
        /// <summary>
        /// Counting OneStarFileRating above, there are twenty rating keys: five star levels, five
        /// faces, thumbs up and down, one to three down arrows, and X, medal, diamond, crown and
        /// check mark. Every string is the constant name plus Geometry.
        /// </summary>
        public const string TwoStarsFileRating = "TwoStarsFileRatingGeometry";
        public const string ThreeStarsFileRating = "ThreeStarsFileRatingGeometry";
        public const string FourStarsFileRating = "FourStarsFileRatingGeometry";
        public const string FiveStarsFileRating = "FiveStarsFileRatingGeometry";
        public const string ErrorFaceFileRating = "ErrorFaceFileRatingGeometry";
        public const string SadFaceFileRating = "SadFaceFileRatingGeometry";
        public const string DontCareFaceFileRating = "DontCareFaceFileRatingGeometry";
        public const string SmileyFaceFileRating = "SmileyFaceFileRatingGeometry";
        public const string HappierFaceFileRating = "HappierFaceFileRatingGeometry";
        public const string ThumbsUpFileRating = "ThumbsUpFileRatingGeometry";
        public const string ThumbsDownFileRating = "ThumbsDownFileRatingGeometry";
        public const string OneDownArrowFileRating = "OneDownArrowFileRatingGeometry";
        public const string TwoDownArrowsFileRating = "TwoDownArrowsFileRatingGeometry";
        public const string ThreeDownArrowsFileRating = "ThreeDownArrowsFileRatingGeometry";
        public const string XFileRating = "XFileRatingGeometry";
        public const string MedalFileRating = "MedalFileRatingGeometry";
        public const string DiamondFileRating = "DiamondFileRatingGeometry";
        public const string CrownFileRating = "CrownFileRatingGeometry";
        public const string CheckMarkFileRating = "CheckMarkFileRatingGeometry";

        //Version Control
        public const string VersionControlIconGeometry = "VersionControlIconGeometry";
        /// <summary>
        /// Counting VersionControlIconGeometry above, there are six version-control keys, and each
        /// string repeats its constant name.
        /// </summary>
        public const string VersionControlItemIconGeometry = "VersionControlItemIconGeometry";
        public const string GettingContentIconGeometry = "GettingContentIconGeometry";
        public const string UploadingContentIconGeometry = "UploadingContentIconGeometry";
        public const string VersionControlAttentionIconGeometry = "VersionControlAttentionIconGeometry";
        public const string VersionControlSyncQueueIconGeometry = "VersionControlSyncQueueIconGeometry";

        public const string VersionVariantsIconGeometry = "VersionVariantsIconGeometry";

        //Workflows Panel
        public const string WorkflowsIconGeometry = "WorkflowsIconGeometry";


        /// <summary>
        /// The personal and shared workspace constants drop Geometry from their names but keep it
        /// in their strings.
        /// </summary>
        public const string PersonalWorkspace = "PersonalWorkspaceIconGeometry";
        public const string SharedWorkspace = "SharedWorkspaceIconGeometry";

        public const string WorkspacesWindowIcon = "WorkspacesWindowIconGeometry";


        /// <summary>
        /// These two previews-panel strings end in Icon rather than IconGeometry, unlike the
        /// materials and external-files keys that follow.
        /// </summary>
        public const string PreviewsPanelGallery = "PreviewsPanelGalleryIcon";
        public const string PreviewsPanelSinglePreview = "PreviewsPanelSinglePreviewIcon";

        public const string PreviewsPanelMaterials = "PreviewsPanelMaterialsIconGeometry";

        public const string PreviewsPanelExternalFiles = "PreviewsPanelExternalFilesIconGeometry";

        public const string RevitFamilyTypes = "RevitFamilyTypesIconGeometry";


        /// <summary>
        /// The short name Refresh maps to the full string RefreshIconGeometry.
        /// </summary>
        public const string Refresh = "RefreshIconGeometry";

        public const string VideoPlayerPlayIcon = "VideoPlayerPlayIconGeometry";
        
        public const string WorkspaceBackupIcon = "WorkspaceBackupIconGeometry";
        public const string FeedbackPanelIcon = "FeedbackPanelIconGeometry";
        /// <summary>
        /// The string has no Geometry suffix and ends in a number, which is part of the key.
        /// </summary>
        public const string CategoryIcon28 = "CategoryIcon28";
    }

}
