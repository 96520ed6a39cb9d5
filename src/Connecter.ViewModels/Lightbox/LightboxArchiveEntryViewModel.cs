/*
 * Loads the lightbox previews of one archive entry through the previews provider: a quality
 * thumbnail and a full-size image, each tracked by its own TaskMonitor. Each load cancels the
 * unfinished load of its kind, sets its status to Loading and maps the outcome to Loaded,
 * NotAvailable or Missing. Full-size failures also show an error friendly state, which is hidden
 * again when a new full-size load starts.
 */
using Connecter.IO;
using Connecter.Model;

namespace Connecter.ViewModels.Lightbox
{
    class LightboxArchiveEntryViewModel : LightboxImageViewModelBase, ILightBoxImageViewModel
    {
        internal ArchiveEntryPath ArchiveEntryPath { get; private set; }

        public LightboxArchiveEntryViewModel(ArchiveEntryPath filePath, LightboxSettings lightboxSettings, IPreviewsProvider previewsProvider) :
            base(lightboxSettings, previewsProvider)
        {
            this.ArchiveEntryPath = filePath;
        }

        internal override void LoadPreviewThumbnail()
        {
            // The earlier monitor is cancelled before a new one replaces it, so the newest request
            // is the only one left uncancelled.
            CancelAnyUnfinishedThumbnailLoading();

            PreviewThumbnailStatus = ImageStatus.Loading;

            mThumbnailTaskMonitor = new TaskMonitor<ImageResult>();

            var task = mPreviewsProvider.GetThumbnailAsync(ArchiveEntryPath, mThumbnailTaskMonitor.CancellationToken, Model.ThumbnailGenerationFlags.Quality);

            mThumbnailTaskMonitor.AttachTo(task)
                .CaptureContext()
                .OnError(ex =>
                {
                    // Any exception leaves the thumbnail Missing without showing a friendly state,
                    // unlike the full-size path.
                    PreviewThumbnailStatus = ImageStatus.Missing;
                })
                .WhenDone(result =>
                {
                    var bitmap = result.Image;
                    if (bitmap != null)
                    {
                        PreviewThumbnail = bitmap;
                        PreviewThumbnailStatus = ImageStatus.Loaded;
                    }
                    else
                    {
                        // A result marked missing means the format could not be previewed, shown
                        // as NotAvailable; any other empty result counts as Missing.
                        PreviewThumbnailStatus = result.IsImageMissing ? ImageStatus.NotAvailable : ImageStatus.Missing;
                    }
                });
        }

        internal override void LoadPreviewFullSize()
        {
            // Hiding first clears an error state shown by an earlier full-size load before the
            // retry.
            FriendlyStateViewModel.Hide();

            CancelAnyUnfinishedFullsizeLoading();

            PreviewFullSizeStatus = ImageStatus.Loading;

            mFullSizeTaskMonitor = new TaskMonitor<GeneratePreviewResult>();

            // Generation uses the lightbox settings' options as they are when the load starts.
            var task = mPreviewsProvider.GetFullSizeImageAsync(ArchiveEntryPath, mLightboxSettings.ImageGenerationOptions, mFullSizeTaskMonitor.CancellationToken);
            mFullSizeTaskMonitor.AttachTo(task)
                .CaptureContext()
                .OnError(ex =>
                {
                    // Exceptions are reported the same way as an unsuccessful result other than an
                    // unreadable image.
                    PreviewFullSizeStatus = ImageStatus.Missing;
                    ShowErrorFriendlyStateBasedOnFullSizeStatus();
                })
                .WhenDone(result =>
                {
                    if (result.IsSuccessful)
                    {
                        PreviewFullSize = result.Bitmap;
                        PreviewFullSizeStatus = ImageStatus.Loaded;
                    }
                    else
                    {
                        // Only an unreadable image is shown as NotAvailable; every other
                        // failure is Missing.
                        PreviewFullSizeStatus = (result.Status == ImageGenerationStatus.ImageNotReadable) ? ImageStatus.NotAvailable : ImageStatus.Missing;
                        ShowErrorFriendlyStateBasedOnFullSizeStatus();
                    }
                });
        }
    }
}
