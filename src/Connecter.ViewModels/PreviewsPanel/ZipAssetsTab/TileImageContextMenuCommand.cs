/*
 * Context menu command that shows one zip entry in the tile viewer; it is visible only for a
 * single selection whose extension the tile viewer supports.
 */
using Connecter.Components.TileViewer;

namespace Connecter.ViewModels.PreviewsPanel.ZipAssetsTab
{
    internal class TileImageContextMenuCommand : ViewModelCommandBase
    {
        private readonly ZipEntryViewModel mZipEntryViewModel;

        private ITileViewerPresenterService TileViewerPresenterService
        {
            get { return mZipEntryViewModel.Parent.TileViewerPresenterService; }
        }

        public TileImageContextMenuCommand(ZipEntryViewModel zipEntryViewModel)
            : base("Tile Image", true, true)
        {
            mZipEntryViewModel = zipEntryViewModel;
        }

        public override void RefreshProperties()
        {
            // The extension checked, and later shown, belongs to the entry this command was built
            // for and is not read from the selection list. With two entries selected the command
            // hides whatever their types.
            IsVisible = mZipEntryViewModel.Parent.SelectedItems.Count == 1 &&
                        TileViewerPresenterService.CanShow(mZipEntryViewModel.ZipArchiveEntryPath.FileExtension);
        }

        protected override void Execute()
        {
            TileViewerPresenterService.Show(mZipEntryViewModel.ZipArchiveEntryPath);
        }
    }
}
