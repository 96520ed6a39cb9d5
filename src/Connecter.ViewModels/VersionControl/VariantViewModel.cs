/*
 * Presents one variant of an item's version history as a view model on top of the shared version
 * base, supplying the variant as its revision details. The constructor keeps the variant, ranks it
 * by its timestamp and hands a thumbnail view model callbacks into this class. Removal and review
 * go through the version control system and log failures instead of throwing, and review may ask
 * for a downloads folder and then run once more. The thumbnail comes from downloading the first
 * preview's content and passing that file to the previews generator.
 */
namespace Connecter.ViewModels.VersionControl
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Media.Imaging;
    using Connecter.Components.Lightbox;
	using Connecter.Components.ModelsVisualizer;
	using Connecter.Components.VideoPlayer;
    using Connecter.IO;
    using Connecter.Model;
    using Connecter.Model.BusinessObjects;
    using Connecter.Model.Items;
    using Connecter.Services;
    using Connecter.ViewModels.Previews;
    using sybelio.Diagnostics;

    #region Type

    internal class VariantViewModel : VersionViewModelBase
    {
        #region Fields
        private readonly IPreviewsGenerator mPreviewsGenerator;
        private readonly IFolderBrowserDialog mFolderBrowserDialog;

        private FilePath mThumbnailPreviewFilePath;
        #endregion

        #region Construction

        public VariantViewModel(IItemTypeSystem itemTypeSystem,
                                IDispatcherService dispatcherService, 
                                IPreviewsGenerator previewsGenerator,
                                IFolderBrowserDialog folderBrowserDialog,
                                IVersionControlSystem versionControlSystem,
                                ILightboxPresenterService lightboxPresenterService,
                                IVideoPlayerPresenterService videoPlayerPresenterService,
								IModelsVisualizerPresenterService modelsVisualizerPresenterService,
                                IBaseItem item, 
                                IVersionVariant variant, 
                                CancellationToken cancellation)
            : base(itemTypeSystem, 
                   dispatcherService, 
                   versionControlSystem, 
                   lightboxPresenterService, 
                   videoPlayerPresenterService, 
                   modelsVisualizerPresenterService, 
                   item, 
                   variant, 
                   cancellation)
        {
            this.mPreviewsGenerator = previewsGenerator;
            this.mFolderBrowserDialog = folderBrowserDialog;

            this.Variant = variant;
            // Timestamp ticks make the rank grow with time, so a later variant always gets a
            // larger value than an earlier one.
            this.mOrderingPriority = this.Variant.Timestamp.Ticks;

            // The thumbnail view model holds no data of its own; it calls back into
            // GetThumbnailAsync to load the image and into OpenPreviewInLightbox when the preview
            // is opened.
            this.ThumbnailViewModel = new PreviewThumbnailViewModel(this.GetThumbnailAsync, this.OpenPreviewInLightbox); 
        }

        #endregion

        #region Properties
        internal IVersionVariant Variant { get; private set; }

        protected override IRevisionDetails RevisionDetails
        {
            get
            {
                return this.Variant;
            }
        }

        public bool IsReviewingVariant { get; internal set; }

        public bool IsRemovingVariant { get; internal set; }

        /// <summary>
        /// Shows how many previews exist beyond the one used as the thumbnail: 3 previews give
        /// "+2", while 0 or 1 preview give null.
        /// </summary>
        public string PreviewsCountText
        {
            get
            {
                // Count() walks the preview sequence on every read of this property.
                var count = this.Variant.Previews.Count();
                if (count <= 1)
                {
                    return null;
                }

                return string.Format("+{0}", count - 1);
            }
        }        
        #endregion

        #region Methods
        /// <summary>
        /// A failure is not passed back to the caller; the returned task still completes normally.
        /// </summary>
        internal async Task RemoveAsync()
        {
            try
            {
                await this.mVersionControlSystem.RemoveVariantAsync(this.mItem, this.Variant);
            }
            catch (Exception ex)
            {
#pragma warning disable 4014
                // The log call runs on a thread pool task that is not awaited, so the method
                // returns without waiting for the error to be written.
                Task.Run(() => Log.Error(ex, "Error while removing version"));
#pragma warning restore 4014
            }
        }

        internal override async Task ReviewAsync()
        {
            try
            {
                // The flag is set before any await, and the finally block clears it on success, on
                // an error and on the retry path alike.
                this.IsReviewingVariant = true;

                // A downloads directory not set or missing means the files cannot be put locally,
                // so the user is asked for a folder and the review runs once more.
                var mResult = await this.mVersionControlSystem.ReviewRevisionAsync(this.mItem, this.Variant);
                if (mResult.Status == ReviewVersionsStatus.VersionDownloadsDirectoryNotSet || mResult.Status == ReviewVersionsStatus.VersionDownloadsDirectoryMissing)
                {
                    var downloadsDirectoryPath = await this.mFolderBrowserDialog.BrowseForFolderAsync("Select folder");
                    // If the dialog returns null or an empty path, the stored directory is left
                    // unchanged and no second review is made.
                    if (downloadsDirectoryPath.IsNotNullOrEmpty())
                    {
                        this.mVersionControlSystem.VersionDownloadsDirectoryPath = downloadsDirectoryPath;

                        // The result of this second review is not inspected, so a further
                        // directory problem here is not reported.
                        await this.mVersionControlSystem.ReviewRevisionAsync(this.mItem, this.Variant);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while reviewing variant");
            }
            finally
            {
                this.IsReviewingVariant = false;
            }
        }

        /// <summary>
        /// Returns null when the variant has no previews or the download fails; otherwise it
        /// returns the generator's bitmap.
        /// </summary>
        private async Task<BitmapSource> GetThumbnailAsync()
        {
            BitmapSource bitmap = null;

            var firstPreview = this.Variant.Previews.FirstOrDefault();
            if (firstPreview != null)
            {
                // ConfigureAwait(false) lets the rest of the method continue off the captured
                // context, so any code added after it must not touch UI objects directly.
                var downloadFileResult = await this.mVersionControlSystem.GetPreviewThumbnailContentAsync(this.mItem, firstPreview, this.mCancellation).ConfigureAwait(false);
                if (downloadFileResult.IsSuccessful)
                {
                    // The path is kept in a field and is overwritten each time a thumbnail is
                    // loaded successfully.
                    this.mThumbnailPreviewFilePath = downloadFileResult.FilePath;

                    var thumbnailData = await this.mPreviewsGenerator.GenerateThumbnailPreviewForAsync(this.mThumbnailPreviewFilePath, this.mCancellation).ConfigureAwait(false);
                    bitmap = thumbnailData.Bitmap;
                }
            }

            return bitmap;
        } 
        #endregion
    }

    #endregion
}
