/*
 * Context menu for a lightbox thumbnail. It adds "Remove Preview" and "Delete Preview" commands,
 * which are enabled only when the thumbnail's main preview is a custom image preview. Both forward
 * to the containing lightbox's RemovePreview, and only Delete asks for the preview files to be
 * deleted. The menu is shown only for item thumbnails. Its file path is the item's own file when
 * the item is an image, and otherwise the custom preview's file.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.ViewModels;

namespace Connecter.ViewModels.Lightbox
{
    internal class LightboxThumbnailContextMenuViewModel : LightboxContextMenuViewModelBase
    {
        private readonly LightboxThumbnailBaseViewModel mLightboxViewModel;

        public LightboxThumbnailContextMenuViewModel(LightboxThumbnailBaseViewModel lightboxViewModel) : base(lightboxViewModel.ContainingVM.Dispatcher)
        {
            this.mLightboxViewModel = lightboxViewModel;

            var removePreviewCommand = new ViewModelCommand("Remove Preview", this.RemovePreviewCommandAction, this.CanRemovePreview, 20);
            var removeAndDeletePreviewCommand = new ViewModelCommand("Delete Preview", this.RemoveAndDeletePreviewCommandAction, this.CanRemovePreview, 30);
            this.mContextMenuCommands.Add(removePreviewCommand);
            this.mContextMenuCommands.Add(removeAndDeletePreviewCommand);

            // Called once here so command states and the common commands' context are set before
            // the menu is first opened.
            this.OnContextMenuOpened();
            this.CanShowContextMenu = mLightboxViewModel is LightboxThumbnailForItemViewModelBase;
        }

        protected override string GetPreviewFullPath()
        {
            var item = mLightboxViewModel.ContainingVM.Context.Item;
            // For image items the item file itself is the preview, so its path comes before any
            // custom preview.
            if (item != null && mLightboxViewModel.ContainingVM.TypeSystem.IsImage(item))
            {
                return item.FilePath.FullPath;
            }
            var customPreview = this.GetCurrentImagePreview() as ICustomImagePreview;
            // Null when the thumbnail is not an item thumbnail or its main preview is not a custom
            // one.
            if (customPreview == null)
                return null;
            return customPreview.FilePath.FullPath;
        }

        private bool CanRemovePreview()
        {
            return this.GetCurrentImagePreview() is ICustomImagePreview;
        }

        /// <summary>
        /// Returns the main image preview of an item thumbnail, or null for any other kind of
        /// thumbnail.
        /// </summary>
        private IImagePreview GetCurrentImagePreview()
        {
            var thumbnailForItem = mLightboxViewModel as LightboxThumbnailForItemViewModelBase;
            if (thumbnailForItem == null)
                return null;
            return thumbnailForItem.MainImagePreview;
        }

        private void RemovePreviewCommandAction()
        {
            var thumbnailForItem = mLightboxViewModel as LightboxThumbnailForItemViewModelBase;
            if (thumbnailForItem != null)
            {
                mLightboxViewModel.ContainingVM.RemovePreview(thumbnailForItem, RemovePreviewsFromItemOptions.None);
            }
        }

        private void RemoveAndDeletePreviewCommandAction()
        {
            var thumbnailForItem = mLightboxViewModel as LightboxThumbnailForItemViewModelBase;
            if (thumbnailForItem != null)
            {
                // DeletePreviewFiles makes this differ from RemovePreviewCommandAction, which
                // passes None.
                mLightboxViewModel.ContainingVM.RemovePreview(thumbnailForItem, RemovePreviewsFromItemOptions.DeletePreviewFiles);
            }
        }
    }
}
