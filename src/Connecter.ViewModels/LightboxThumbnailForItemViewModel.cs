/*
 * Lightbox thumbnail for an item's preview. It adds nothing of its own and passes the preview,
 * item, owning lightbox and previews manager to its base.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels
{
    class LightboxThumbnailForItemViewModel : LightboxThumbnailForItemViewModelBase, ILightBoxImageViewModel
    {
        #region ctor
        public LightboxThumbnailForItemViewModel(IImagePreview preview, IBaseItem item, LightboxViewModel containingVM, Connecter.Model.IItemPreviewsManager previewsManager)
            : base(preview, item, containingVM, previewsManager)
        {
        }
        #endregion
    }
}
