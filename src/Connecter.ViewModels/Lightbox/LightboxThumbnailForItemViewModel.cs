/*
 * Defines two lightbox thumbnail view models that both implement ILightBoxImageViewModel. The item
 * version hands its preview, item, containing lightbox and previews manager unchanged to its base
 * class. The web product version has no item, uses a web product previews manager, and turns off
 * two base features.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using System.ComponentModel.Composition;
using Connecter.Common;

namespace Connecter.ViewModels.Lightbox
{
    internal class LightboxThumbnailForItemViewModel : LightboxThumbnailForItemViewModelBase, ILightBoxImageViewModel
    {
        public LightboxThumbnailForItemViewModel( IImagePreview preview, IBaseItem item, LightboxViewModel containingVM, IItemPreviewsManager previewsManager )
            : base( preview, item, containingVM, previewsManager )
        { }
    }

    internal class LightboxThumbnailForWebProductViewModel : LightboxThumbnailBaseViewModel, ILightBoxImageViewModel
    {
        /// <summary>
        /// Always false, so thumbnails for web products can't be dragged.
        /// </summary>
        public override bool IsDragDropSupported
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Always false, so a web product's preview can't be removed from the lightbox.
        /// </summary>
        public override bool IsRemovingPreviewSupported
        {
            get
            {
                return false;
            }
        }

        public LightboxThumbnailForWebProductViewModel( IImagePreview preview, LightboxViewModel containingVM, IWebProductPreviewsManager previewsManager )
            : base( preview, containingVM, previewsManager )
        { }
    }
}
