/*
 * Numeric ordering keys for items context menu commands, ranging from 10 to 200. The keys are
 * doubles, so a command can be placed between two neighbours with a fractional value instead of
 * renumbering them. RevitUpdateNativePreview 99.5 sits between 99 and 100 this way, and
 * DeleteAssetAndPreviewsFromFS 139.5 sits between 139 and 140.
 */
namespace Connecter.Model.Items
{
    public static class ItemsContextMenuCommandsOrdering
    {
        public const double OpenFileWithDefaultProgram = 10d;
        public const double OpenWithProgram = 20d;
        public const double OpenInExplorer = 30d;
        public const double CopyIxsavoPath = 32d;
        public const double CopyFileFullPath = 35d;
        public const double PlayVideo = 47d;
        public const double OpenTileViewer = 48d;
        public const double ManageExternalFiles = 50d;
        public const double ReferencesView = 55d;
        public const double LocateFolder = 60d;
        public const double IsolateView = 70d;
        public const double RemoveFromIsolatedView = 80d;
        public const double AddCustomPreviews = 90d;
        public const double GenerateCustomPreviews = 92d;
        public const double RemoveCustomPreviews = 95d;
        public const double RemoveCustomPreviewsAndDeleteFiles = 98d;
        public const double RevitGenerateFamilyPreviews = 99d;
        public const double RevitUpdateNativePreview = 99.5d;
        public const double ViewGallery = 100d;
        public const double InteractivePreview = 105d;
        public const double RemoveFileFromWebProduct = 110d;
        public const double RemoveMissingItem = 120d;
        public const double RelocateMissingItem = 130d;
        public const double CutFiles = 131d;
        public const double CopyFiles = 132d;
        public const double DeleteFileFromFS = 139d;
        public const double DeleteAssetAndPreviewsFromFS = 139.5d;
        public const double RenameFileInFS = 140d;
        public const double CopyAssetTags = 142d;
        public const double AddAssetTags = 144d;
        public const double ReplaceAssetTags = 148d;
        public const double ShowFileProperties = 150d;
        public const double ViewImagesSideBySide = 155d;
        public const double OpenItemTagsManagementComponent = 160d;
        /// <summary>
        /// StartUnstarItems 165, RateItems 166 and EditItemDescription 168 are packed closely,
        /// leaving only 167 and 169 as free whole numbers before HideUnhideItems 170.
        /// </summary>
        public const double StartUnstarItems = 165d;
        public const double RateItems = 166d;
        public const double EditItemDescription = 168d;
        public const double HideUnhideItems = 170d;
        public const double RevitLoadInProject = 180d;
        public const double RevitImportAsset = 190d;
        public const double RevitConvertAsset = 195d;
        public const double RemoveItemsFromCollections = 200d;
        /// <summary>
        /// AddCustomProperties and RemoveCustomProperties start again at 10 and 20, the same values
        /// as OpenFileWithDefaultProgram and OpenWithProgram, so within each pair the key alone
        /// gives no order.
        /// </summary>
        public const double AddCustomProperties = 10d;
        public const double RemoveCustomProperties = 20d;
    }
}
