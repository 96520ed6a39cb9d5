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
            // Counts only selected entries whose extension the multi-image viewer can show.
            var supportedCount = selectedItems.Count(i => MultiImageViewerPresenterService.CanShow(i.ZipArchiveEntryPath.FileExtension));

            // Shown only when at least two such images exist, since comparing needs two.
            IsVisible = supportedCount > 1;
        }

        protected override void Execute()
        {
            var imagesPaths = mZipEntryViewModel.Parent.SelectedItemsInternal.Where(i => MultiImageViewerPresenterService.CanShow(i.ZipArchiveEntryPath.FileExtension))
                                                                      .Select(i => i.ZipArchiveEntryPath)
                                                                      .ToList();

            // When the selection exceeds the viewer's limit the list is trimmed before showing.
            if (imagesPaths.Count > MultiImageViewerPresenterService.MaxImagesCount)
            {
                // With 6 paths this removes 2 items starting at index 3, leaving 4.
                imagesPaths.RemoveRange(3, imagesPaths.Count - 4);
            }

            MultiImageViewerPresenterService.Show(imagesPaths.ToMultipleFilesContentSource());
        }
    }
}
