/*
 * Holds the string identifiers for the commands in the items context menu. There are forty public
 * constants, covering file operations, viewers, previews, tags, collections and cataloguing. Each
 * value equals its member name except CopyFileFullPath, so code that stores or compares these
 * strings must use the value, not the name. The members are const, so their values are copied into
 * any compiled code that reads them, and changing one requires rebuilding those callers.
 */
namespace Connecter.Model.Items
{
    public static class ItemsContextMenuCommandIDs
    {
        public const string RenameFile = "RenameFile";
        public const string DeleteFile = "DeleteFile";
        public const string DeleteAssetAndPreviews = "DeleteAssetAndPreviews";
        public const string MoveFiles = "MoveFiles";
        public const string CopyFiles = "CopyFiles";
        public const string CutFiles = "CutFiles";
        public const string ViewGallery = "ViewGallery";
        public const string OpenInIxsavo = "OpenInIxsavo";
        public const string PlayVideo = "PlayVideo";
        public const string PlayAudio = "PlayAudio";
        public const string CompareImages = "CompareImages";
        public const string ImageDifferencesViewer = "ImageDifferencesViewer";
        public const string ViewImagesSideBySide = "ViewImagesSideBySide";
        public const string OpenTileViewer = "OpenTileViewer";
        public const string Feedback = "Feedback";
        /// <summary>
        /// The name and the value both end in "ItemsCommand", unlike the neighbouring IDs, and the
        /// full string is the identifier that must match.
        /// </summary>
        public const string CopyIxsavoPathItemsCommand = "CopyIxsavoPathItemsCommand";
        public const string OpenWithProgram = "OpenWithProgram";
        public const string SelectContainingRepository = "SelectContainingRepository";
        public const string RemoveMissingItem = "RemoveMissingItem";
        public const string RemoveFromIsolatedView = "RemoveFromIsolatedView";
        public const string IsolateView = "IsolateView";
        public const string AddPreviews = "AddPreviews";
        public const string RemovePreviews = "RemovePreviews";
        public const string RemovePreviewsAndDeleteFiles = "RemovePreviewsAndDeleteFiles";
        public const string ShowFileProperties = "ShowFileProperties";
        public const string RemoveFileFromWebProduct = "RemoveFileFromWebProduct";
        public const string OpenInExplorer = "OpenInExplorer";
        public const string ManageExternalFiles = "ManageExternalFiles";
        public const string OpenFileWithDefaultProgram = "OpenFileWithDefaultProgram";
        public const string RelocateMissingItem = "RelocateMissingItem";
        /// <summary>
        /// The value is "CopyFilePath", not the member name, so a match against the string
        /// "CopyFileFullPath" will not find this command.
        /// </summary>
        public const string CopyFileFullPath = "CopyFilePath";
        public const string PasteFiles = "PasteFiles";
        public const string RateItem = "RateItem";
        public const string CopyAssetTags = "CopyAssetTags";
        public const string AddAssetTags = "AddAssetTags";
        public const string ReplaceAssetTags = "ReplaceAssetTags";
        public const string RemoveItemsFromCollections = "RemoveItemsFromCollections";
        public const string OpenItemTagsManagement = "OpenItemTagsManagement";
        public const string CatalogItem = "CatalogItem";
        public const string UncatalogItem = "UncatalogItem";
    }
}
