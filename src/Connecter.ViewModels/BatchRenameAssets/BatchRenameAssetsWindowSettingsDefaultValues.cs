/*
 * Minimum window and column sizes for the batch rename window; the window settings use them both
 * as initial values and as fallbacks for values below 1.
 */
namespace Connecter.ViewModels.BatchRenameAssets
{
    internal class BatchRenameAssetsWindowSettingsDefaultValues
    {
        public const int WindowMinWidth = 1365;
        public const int WindowMinHeight = 740;

        public const double FileNameCellMinWidth = 150;
        public const double PreviewThumbnailCellMinWidth = 180;
        public const double NewFileNameCellMinWidth = 150;
        public const double PathCellMinWidth = 150;
        public const double StatusCellMinWidth = 100;
    }
}
