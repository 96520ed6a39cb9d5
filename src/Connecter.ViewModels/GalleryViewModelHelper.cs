namespace Connecter.ViewModels
{
    /// <summary>
    /// Gallery tile measures the view models hand to the tile panels. Written from its caller
    /// (AssetsTabPreviewsPanelViewModelBase) and the gallery views: a tile is its square
    /// thumbnail plus the rows under it (BalancedWrapPanel: height = width + ItemHeightOffset).
    /// </summary>
    internal static class GalleryViewModelHelper
    {
        /// <summary>
        /// The file-format label of a gallery tile (Views GalleryItemFileFormatDataLabelFactory):
        /// 16 high, 1 below the thumbnail.
        /// </summary>
        private const double FileFormatLabelHeight = 16;
        private const double FileFormatLabelTopMargin = 1;

        /// <summary>
        /// The height a tile has beyond its square thumbnail at the given size: the file-format
        /// label row. The label keeps its height and font at every size (only its renderer text
        /// shows or hides it), so each size gets the same row.
        /// </summary>
        public static double DetermineItemThumbnailHeightOffset(GalleryThumbSize thumbSize)
        {
            return FileFormatLabelTopMargin + FileFormatLabelHeight;
        }
    }
}
