/*
 * Lightbox thumbnail for a web product's preview that has preview removal turned off. The support
 * flag and the can-remove check both return false, and the remove action throws
 * NotSupportedException. The constructor passes the preview, owning lightbox and web-product
 * previews manager to the base.
 */
using Connecter.Model.BusinessObjects;
using System;

namespace Connecter.ViewModels
{
    class LightboxThumbnailForWebProductViewModel : LightboxThumbnailBaseViewModel, ILightBoxImageViewModel
    {
        #region ILightBoxImageViewModel Implementation
        public override bool IsRemovingPreviewSupported
        {
            get
            {
                return false;
            }
        }

        protected override void RemovePreviewAction()
        {
            throw new NotSupportedException();
        }

        protected override bool CanRemovePreview()
        {
            return false;
        }
        #endregion

        #region ctor
        public LightboxThumbnailForWebProductViewModel(IImagePreview preview, LightboxViewModel containingVM, Connecter.Model.IWebProductPreviewsManager previewsManager)
            : base(preview, containingVM, previewsManager)
        {
        }
        #endregion
    }
}
