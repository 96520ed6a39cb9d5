/*
 * Loads the thumbnail and full-size images for a lightbox entry backed by a plain file path
 * through the previews provider. Each load first cancels any unfinished load of the same kind,
 * then creates a new TaskMonitor, so the cancellation token and callbacks belong to that load
 * only. Results are mapped onto ImageStatus. A null thumbnail image or an unsuccessful full-size
 * result becomes Missing when the provider reports the image missing, and Failed otherwise.
 * Full-size failures also show the error friendly state.
 */
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.Items;
using System.Threading.Tasks;

namespace Connecter.ViewModels.Lightbox
{
    internal class LightboxImageFileViewModel : LightboxImageViewModelBase, ILightBoxImageViewModel
    {
        internal FilePath FilePath { get; private set; }

        public LightboxImageFileViewModel(FilePath filePath, LightboxSettings lightboxSettings, IPreviewsProvider previewsProvider)
            :base(lightboxSettings, previewsProvider)
        {
            FilePath = filePath;
        }

        internal override void LoadPreviewThumbnail()
        {
            // Cancelling first keeps a slower earlier request from overwriting the result of this
            // one.
            this.CancelAnyUnfinishedThumbnailLoading();
            PreviewThumbnailStatus = ImageStatus.Loading;
            // A new monitor for each load, so the token handed to the provider cancels only this
            // request.
            this.mThumbnailTaskMonitor = new TaskMonitor<ImageResult>();
            var loadingTask = mPreviewsProvider.GetThumbnailAsync(FilePath, mThumbnailTaskMonitor.CancellationToken,
                                        ThumbnailGenerationFlags.Quality);
            this.mThumbnailTaskMonitor.AttachTo(loadingTask).CaptureContext().OnError((ex) =>
            {
                PreviewThumbnailStatus = ImageStatus.Failed;
            })
            .WhenDone((result) => 
            {
                var bitmap = result.Image;
                if (bitmap != null)
                {
                    PreviewThumbnail = bitmap;
                    PreviewThumbnailStatus = ImageStatus.Loaded;
                }
                else
                {
                    // No bitmap means either a missing source (Missing) or any other failure
                    // (Failed).
                    PreviewThumbnailStatus = result.IsImageMissing ? ImageStatus.Missing : ImageStatus.Failed;
                }
            });
        }

        internal override void LoadPreviewFullSize()
        {
            // Any earlier error state is hidden before loading, and it is shown again only if this
            // load fails.
            this.FriendlyStateViewModel.Hide();
            this.CancelAnyUnfinishedFullsizeLoading();
            PreviewFullSizeStatus = ImageStatus.Loading;
            this.mFullSizeTaskMonitor = new TaskMonitor<GeneratePreviewResult>();
            Task<GeneratePreviewResult> loadingTask = mPreviewsProvider.GetFullSizeImageAsync(FilePath,
                mLightboxSettings.ImageGenerationOptions, mFullSizeTaskMonitor.CancellationToken);
            this.mFullSizeTaskMonitor.AttachTo(loadingTask)
                .CaptureContext()
                .OnError((ex) =>
                {
                    PreviewFullSizeStatus = ImageStatus.Failed;
                    this.ShowErrorFriendlyStateBasedOnFullSizeStatus();
                })
                .WhenDone((result) =>
                {
                    // Only a successful result assigns the bitmap. Otherwise the status comes from
                    // result.Status, with ImageMissing mapped to Missing and anything else to
                    // Failed.
                    if (result.IsSuccessful)
                    {
                        PreviewFullSize = result.Bitmap;
                        PreviewFullSizeStatus = ImageStatus.Loaded;
                    }
                    else
                    {
                        PreviewFullSizeStatus = result.Status == ImageGenerationStatus.ImageMissing ? ImageStatus.Missing : ImageStatus.Failed;
                        this.ShowErrorFriendlyStateBasedOnFullSizeStatus();
                    }
                });
        }
    }
}
