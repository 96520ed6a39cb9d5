/*
 * Presents one item version: its number, its variant count and a thumbnail built from its first
 * preview, and lets the user review it through the version control system. When the view loads, it
 * checks whether the version's content is available and fetches the variant count; both run as
 * fire-and-forget async void methods that log their own errors. A review that reports a missing or
 * unset downloads directory prompts once for a folder, stores it on the version control system and
 * retries. The variant count is refreshed again after add-version and add-variant actions finish.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.ViewModels.Previews;

namespace Connecter.ViewModels.VersionControl
{
    internal class VersionViewModel : VersionViewModelBase
    {
        protected readonly IPreviewsGenerator mPreviewsGenerator;
        protected readonly IFolderBrowserDialog mFolderBrowserDialog;

        private FilePath mThumbnailPreviewFilePath;

        /// <summary>
        /// Stays 0 until the first RefreshVariantsCount call completes.
        /// </summary>
        protected int mVariantsCount = 0;

        internal bool IsReviewingVersion { get; set; } = false;

        /// <summary>
        /// True when this version's number equals the item's highest version number, e.g. version 4
        /// of an item whose last version is 4.
        /// </summary>
        internal bool IsLastVersion => mItem.GetLastVersionNumber() == Version.VersionNumber;

        internal IItemVersion Version { get; private set; }
        internal IVersionDetails VersionDetails { get; private set; }

        protected override IRevisionDetails RevisionDetails => VersionDetails;

        public string VersionNumber => Version.VersionNumber.ToString();

        public int VariantsCount
        {
            get => mVariantsCount;
            set
            {
                // Unchanged values raise no PropertyChanged, so repeated refreshes with the same
                // count do not re-notify bindings.
                if (Equals(mVariantsCount, value))
                    return;

                mVariantsCount = value;
                OnPropertyChanged(nameof(VariantsCount));
            }
        }

        public VersionViewModel(IItemTypeSystem itemTypeSystem, 
                                IDispatcherService dispatcherService, 
                                IPreviewsGenerator previewsGenerator, 
                                IFolderBrowserDialog folderBrowserDialog, 
                                Model.Items.IVersionControlSystem versionControlSystem,
                                Connecter.Components.Lightbox.ILightboxPresenterService lightboxPresenterService,
                                Connecter.Components.VideoPlayer.IVideoPlayerPresenterService videoPlayerPresenterService,
                                Connecter.Components.ModelsVisualizer.IModelsVisualizerPresenterService modelsVisualizerPresenterService, 
                                IBaseItem item, 
                                IVersionDetails versionDetails,
                                IItemVersion version,
                                CancellationToken cancellation)
        : base(itemTypeSystem, dispatcherService, versionControlSystem, lightboxPresenterService, videoPlayerPresenterService, modelsVisualizerPresenterService, item, version, cancellation)
        {
            mPreviewsGenerator = previewsGenerator;
            mFolderBrowserDialog = folderBrowserDialog;

            Version = version;
            VersionDetails = versionDetails;

            // The version number is used directly as the ordering priority, so version 3 gets
            // priority 3.
            mOrderingPriority = Version.VersionNumber;

            // The thumbnail view model receives GetThumbnailAsync as its image loader and
            // OpenPreviewInLightbox as its open action.
            ThumbnailViewModel = new PreviewThumbnailViewModel(GetThumbnailAsync, OpenPreviewInLightbox);
        }

        internal override async Task ReviewAsync()
        {
            try
            {
                // The flag covers the whole review, including the folder prompt and the retry, and
                // the outer finally clears it even when the inner catch has logged an error.
                IsReviewingVersion = true;
                try
                {
                    var reviewVersionsResult = await mVersionControlSystem.ReviewRevisionAsync(mItem, VersionDetails);
                    // Only the two directory statuses lead to the folder prompt; any other status
                    // ends the review here.
                    if(reviewVersionsResult.Status != Model.Items.ReviewVersionsStatus.VersionDownloadsDirectoryNotSet && 
                       reviewVersionsResult.Status != Model.Items.ReviewVersionsStatus.VersionDownloadsDirectoryMissing)
                        return;

                    var contentDownloadTargetFolderPath = await mFolderBrowserDialog.BrowseForFolderAsync("Select folder");
                    // A cancelled dialog returns a null or empty path and ends the review without
                    // changing the downloads directory.
                    if (!contentDownloadTargetFolderPath.IsNotNullOrEmpty())
                        return;

                    // The path must be set before the retry, which relies on it for the download
                    // location.
                    mVersionControlSystem.VersionDownloadsDirectoryPath = contentDownloadTargetFolderPath;

                    // The retry's result is not checked, so a second failure status ends the
                    // review silently.
                    await mVersionControlSystem.ReviewRevisionAsync(mItem, VersionDetails);
                }
                catch (Exception ex)
                {
                    sybelio.Diagnostics.Log.Error(ex, "Error while reviewing version");
                }
            }
            finally
            {
                IsReviewingVersion = false;
            }
        }

        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();

            // Neither call is awaited, so the availability check and the variant count request run
            // at the same time.
            CheckVersionContentStatus();
            RefreshVariantsCount();
        }

        private async void RefreshVariantsCount()
        {
            try
            {
                // Errors must be caught here because an async void method cannot pass an exception
                // back to its caller.
                VariantsCount = await mVersionControlSystem.GetVersionVariantsCount(VersionDetails, mCancellation);
            }
            catch (Exception ex)
            {
                // Logging is handed to the thread pool and is not awaited.
                Task.Run(() =>sybelio.Diagnostics.Log.Error(ex, "Error while refreshing variants"));
            }
        }

        private async void CheckVersionContentStatus()
        {
            try
            {
                var isContentAvailable = await mVersionControlSystem.IsContentForVersionAvailablAsync(mItem, VersionDetails);

                IsContentMissing = !isContentAvailable;
            }
            catch (Exception ex)
            {
                Task.Run(() => sybelio.Diagnostics.Log.Error(ex, "Error while checking content availability"));
            }
        }

        private async Task<System.Windows.Media.Imaging.BitmapSource> GetThumbnailAsync()
        {
            System.Windows.Media.Imaging.BitmapSource thumbnail = null;
            // A version without previews yields a null thumbnail.
            if(Version.Previews.Any())
            {
                var revisionPreview = Version.Previews.First();
                // Because of ConfigureAwait(false), the rest of this method may run off the UI
                // thread.
                var previewContentResult = await mVersionControlSystem.GetPreviewThumbnailContentAsync(mItem, revisionPreview, mCancellation).ConfigureAwait(false);

                // A failed content result leaves the thumbnail null and the stored path unchanged.
                if (previewContentResult.IsSuccessful)
                {
                    mThumbnailPreviewFilePath = previewContentResult.FilePath;
                    var previewResult = await mPreviewsGenerator.GenerateThumbnailPreviewForAsync(mThumbnailPreviewFilePath, mCancellation).ConfigureAwait(false);
                    thumbnail = previewResult.Bitmap;
                }
            }
            return thumbnail;
        }

        protected override void OnVersionControlActionFinished(Model.Items.IVersionControlItemAction action)
        {
            // Only adding a version or a variant (review) can change the variant count. Other actions leave
            // it as it is.
            if (action.Type == Model.Items.VersionControlActionType.AddNewVersion || action.Type == Model.Items.VersionControlActionType.AddNewVariant)
            {
                // The refresh is queued through the dispatcher service, and the returned task is
                // not awaited.
                mDispatcherService.QueueWorkAsync(() => RefreshVariantsCount());
            }
        }
    }
}
