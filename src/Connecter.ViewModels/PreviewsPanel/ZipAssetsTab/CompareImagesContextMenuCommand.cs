/*
 * Context menu command that opens, side by side in the multi-image viewer, the selected zip
 * entries whose extension that viewer supports; it is visible only when at least two such entries
 * are selected, and it passes at most the viewer's maximum count.
 */
using Connecter.Components.MultiImageViewer;
using Connecter.Model;
using System.Linq;

namespace Connecter.ViewModels.PreviewsPanel.ZipAssetsTab
{
    internal class CompareImagesContextMenuCommand : ViewModelCommandBase
    {
        private readonly ZipEntryViewModel mZipEntryViewModel;

        private IMultiImageViewerPresenterService MultiImageViewerPresenterService
        {
            get { return mZipEntryViewModel.Parent.MultiImageViewerPresenterService; }
        }

        public CompareImagesContextMenuCommand(ZipEntryViewModel zipEntryViewModel)
            : base("Compare Images", true, true)
        {
            mZipEntryViewModel = zipEntryViewModel;
        }

        public override void RefreshProperties()
        {
            var selectedItems = mZipEntryViewModel.Parent.SelectedItemsInternal;
            // Only entries with a supported extension count. With three selected entries of which
            // two are supported, the count is 2 and the command shows.
            var supportedCount = selectedItems.Count(i => MultiImageViewerPresenterService.CanShow(i.ZipArchiveEntryPath.FileExtension));

            IsVisible = supportedCount > 1;
        }

        protected override void Execute()
        {
            var imagesPaths = mZipEntryViewModel.Parent.SelectedItemsInternal.Where(i => MultiImageViewerPresenterService.CanShow(i.ZipArchiveEntryPath.FileExtension))
                                                                      .Select(i => i.ZipArchiveEntryPath)
                                                                      .ToList();

            // For example, with MaxImagesCount 4 and six paths, RemoveRange(4, 2) drops the fifth
            // and sixth paths and keeps the selection order of the rest.
            if (imagesPaths.Count > MultiImageViewerPresenterService.MaxImagesCount)
            {
                // Removes every path beyond the limit, keeping the first MaxImagesCount items.
                imagesPaths.RemoveRange(MultiImageViewerPresenterService.MaxImagesCount, imagesPaths.Count - MultiImageViewerPresenterService.MaxImagesCount);
            }

            MultiImageViewerPresenterService.Show(imagesPaths.ToMultipleFilesContentSource());
        }
    }
}
