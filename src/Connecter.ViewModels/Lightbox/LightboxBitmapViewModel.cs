/*
 * Shows an image that is already in memory: both the thumbnail and the full-size preview are the
 * given bitmap and start as Loaded.
 */
using Connecter.Model;
using System.Windows.Media.Imaging;
using Connecter.IO;

namespace Connecter.ViewModels.Lightbox
{
    class LightboxBitmapViewModel : LightboxImageViewModelBase, ILightBoxImageViewModel
    {
        readonly BitmapSource mBitmap;
        
        public LightboxBitmapViewModel(BitmapSource bitmap, LightboxSettings lightboxSettings, IPreviewsProvider previewsProvider) : base(lightboxSettings, previewsProvider)
        {
            mBitmap = bitmap;
            // Backing fields are set directly, so no change notifications are raised during
            // construction.
            this.mPreviewThumbnail = mBitmap;
            this.mPreviewFullSize = mBitmap;
            mPreviewThumbnailStatus = ImageStatus.Loaded;
            mPreviewFullSizeStatus = ImageStatus.Loaded;
        }        
    }
}
