/*
 * Thumbnail view models for previews that belong to an item. Whether a preview can be dragged or
 * removed is asked of the item previews manager's policy each time the property is read.
 * UpdatePreviewIndexFromViewModelIndex pushes a reorder back to the manager and rolls it back on
 * failure, and removal goes through the containing lightbox. The GIF variant also exposes the
 * preview file as a Uri.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model;
using Connecter.Model.Items;
using Connecter.Serialization;
using Connecter.Services;
using Connecter.ViewModels;
using System;
using System.Linq;

namespace Connecter.ViewModels.Lightbox
{
    internal abstract class LightboxThumbnailForItemViewModelBase : LightboxThumbnailBaseViewModel
    {
        private readonly IItemPreviewsManager mItemPreviewsManager;
        #region Public Properties

        public IBaseItem Item { get; private set; }
        public override bool IsDragDropSupported => mItemPreviewsManager.GetPolicy(mPreview).CanBeReordered;
        public override bool IsRemovingPreviewSupported => mItemPreviewsManager.GetPolicy(mPreview).CanBeRemoved;

        #endregion Public Properties

        #region Constructors

        public LightboxThumbnailForItemViewModelBase(IImagePreview preview, IBaseItem item, LightboxViewModel containingVM, IItemPreviewsManager previewsManager)
            : base(preview, containingVM, previewsManager)
        {
            Item = item;
            mItemPreviewsManager = previewsManager;
        }

        #endregion Constructors

        internal void UpdatePreviewIndexFromViewModelIndex()
        {
            // Nothing to do when the view model index already matches the preview's index, for
            // example after a drop that left the thumbnail in place.
            if (Index == MainImagePreview.Index) return;

            // Only failure is handled here: Index is reset to the preview's index and an error
            // dialog is shown.
            mItemPreviewsManager.ChangeCustomPreviewPositionAsync(Item, MainImagePreview, Index)
                                .CaptureContext()
                                .OnError(ex =>
                                {
                                    Index = MainImagePreview.Index;
                                    mContainingVM.MessageDialog.ShowError("Could not change preview position.\nSomething went wrong ...", "OK");
                                });
        }

        protected override void RemovePreviewAction()
        {
            // Delegates to the lightbox with no extra options, so the lightbox owns the removal
            // and any list update.
            mContainingVM.RemovePreview(this, RemovePreviewsFromItemOptions.None);
        }
    }

    internal class LightboxGifThumbnailForItemViewModel : LightboxThumbnailForItemViewModelBase, ILightboxGifViewModel
    {
        public Uri Uri { get; private set; }

        public LightboxGifThumbnailForItemViewModel(FilePath previewPath, IImagePreview preview, IBaseItem item, LightboxViewModel containingVM, IItemPreviewsManager previewsManager)
            : base(preview, item, containingVM, previewsManager)
        {
            // The Uri constructor needs an absolute path here; a relative FullPath would make it
            // throw.
            Uri = new Uri(previewPath.FullPath);
        }
    }
}
