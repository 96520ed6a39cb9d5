/*
 * A lightbox thumbnail for an item's GIF preview that also exposes the preview file as a Uri.
 */
using System;
using Connecter.Model;
using Connecter.Model.BusinessObjects;


namespace Connecter.ViewModels
{
    class LightboxGifThumbnailForItemViewModel : LightboxThumbnailForItemViewModelBase, ILightboxGifViewModel
    {
        public Uri Uri { get; private set; }

        public LightboxGifThumbnailForItemViewModel(IO.FilePath previewPath,
            IImagePreview preview,
            IBaseItem item,
            LightboxViewModel containingVM,
            IItemPreviewsManager previewsManager)
            : base(preview, item, containingVM, previewsManager)
        {
            // The path must be absolute; constructing a Uri from a relative path throws
            // UriFormatException.
            Uri = new Uri(previewPath.FullPath);
        }
    }
}
