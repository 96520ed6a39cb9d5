/*
 * Loads one full-size preview image for display and keeps it current when its file changes. Start
 * begins LoadImageAsync, which moves PreviewState from NotLoaded to Loading and then to Loaded,
 * Failed or Cancelled, raising LoadingPreviewFailed with a message on failure.
 * GetPreviewFromSourceAsync picks the route by source type: Preview goes through the item previews
 * manager, and every other type goes through GetPreviewWithProviderAsync. A file-change
 * notification for a matching path waits two seconds and then reloads on application idle without
 * toggling IsLoading. One cancellation token is shared by all of this work, and Dispose cancels
 * it.
 */
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.Services;

namespace Connecter.ViewModels.PreviewsPanel.FullSizeTab
{
    internal class FullSizePreviewViewModel : sybelio.ComponentModel.NotifyingPropertyChangeObject,
                                              IFullSizePreviewViewModel,
                                              IDisposable
    {
        /// <summary>
        /// Seconds HandleFileChangedInFS waits after a matching change before it schedules a
        /// reload.
        /// </summary>
        private const double IntervalToDelayRefreshInSeconds = 2.0;

        private readonly Model.IPreviewsProvider mPreviewsProvider;
        private readonly Services.IDispatcherService mDispatcherService;
        private readonly Model.IItemPreviewsManager mItemPreviewsManager;

        private readonly IPreviewInfo mPreviewInfo;

        /// <summary>
        /// Every load, delay and idle callback gets this token, and only Dispose cancels its
        /// source, so they all stop together.
        /// </summary>
        private readonly CancellationToken mCancellation;
        private readonly CancellationTokenSource mTokenSource;

        /// <summary>
        /// Fixed at construction: only Preview and ImageFilePath sources have a path that
        /// ShouldRefreshPreview can match, so other source types ignore file-change events.
        /// </summary>
        private readonly bool mShouldHandleFileChangeEvent;

        public FullSizePreviewViewModel(Services.IDispatcherService dispatcherService,
                                        Model.IPreviewsProvider previewsProvider,
                                        Model.IItemPreviewsManager itemPreviewsManager,
                                        IPreviewInfo previewInfo)
        {
            mDispatcherService = dispatcherService;
            mPreviewsProvider = previewsProvider;
            mItemPreviewsManager = itemPreviewsManager;
            mPreviewInfo = previewInfo;

            PreviewState = FullSizePreviewState.NotLoaded;

            mTokenSource = new CancellationTokenSource();
            mCancellation = mTokenSource.Token;

            mShouldHandleFileChangeEvent = previewInfo.PreviewSource.Type == PreviewSourceType.Preview ||
                            previewInfo.PreviewSource.Type == PreviewSourceType.ImageFilePath;
        }

        public IBaseItem Asset => mPreviewInfo.Asset;

        public event sybelio.SingleValueArgsEventHandler<string> LoadingPreviewFailed;

        private bool mIsLoading;

        public bool IsLoading
        {
            get { return mIsLoading; }
            // Skips unchanged values, so repeated assignments raise no extra notification.
            protected set
            {
                if (mIsLoading == value)
                {
                    return;
                }

                mIsLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        public string AssetName => mPreviewInfo.AssetName;

        public string PreviewName => mPreviewInfo.Name;

        private BitmapSource mFullSizeImage;

        public BitmapSource FullSizeImage
        {
            get { return mFullSizeImage; }
            // Unlike the other setters, this one notifies even when the same bitmap is assigned
            // again.
            set
            {
                mFullSizeImage = value;
                OnPropertyChanged(nameof(FullSizeImage));
            }
        }

        private FullSizePreviewState mPreviewState;

        public FullSizePreviewState PreviewState
        {
            get { return mPreviewState; }
            private set
            {
                if (mPreviewState == value)
                {
                    return;
                }

                mPreviewState = value;
                OnPropertyChanged(nameof(PreviewState));
            }
        }

        /// <summary>
        /// The returned task is not awaited, so results reach the caller only through PreviewState,
        /// FullSizeImage and LoadingPreviewFailed.
        /// </summary>
        public void Start()
        {
            LoadImageAsync(isRefreshingPreviewOnly: false);
        }

        /// <summary>
        /// With isRefreshingPreviewOnly true, IsLoading and PreviewState are not set to loading, so
        /// the current image stays shown until the new result replaces it or the state changes to
        /// Failed or Cancelled.
        /// </summary>
        private async Task LoadImageAsync(bool isRefreshingPreviewOnly)
        {
            try
            {
                if (!isRefreshingPreviewOnly)
                {
                    IsLoading = true;
                    PreviewState = FullSizePreviewState.Loading;
                }

                var result = await GetPreviewFromSourceAsync();

                // Checked after the await, so a source that returns normally after Dispose still
                // ends as Cancelled and sets no image.
                if (mCancellation.IsCancellationRequested)
                {
                    PreviewState = FullSizePreviewState.Cancelled;
                }
                else if (result.IsSuccessful)
                {
                    FullSizeImage = result.Image;

                    PreviewState = FullSizePreviewState.Loaded;
                }
                else
                {
                    // The event fires before the state becomes Failed, so handlers still see the
                    // previous state.
                    RaiseLoadingPreviewFailed(result.ErrorMessage);

                    PreviewState = FullSizePreviewState.Failed;
                }
            }
            catch (OperationCanceledException)
            {
                PreviewState = FullSizePreviewState.Cancelled;
            }
            catch (Exception ex)
            {
                var exception = ex;

                PreviewState = FullSizePreviewState.Failed;

                RaiseLoadingPreviewFailed("Generating preview failed");

                // Logging is queued to the thread pool and not awaited, so the method returns
                // without waiting for it.
                System.Threading.Tasks.Task.Run((() =>
                {
                    sybelio.Diagnostics.Log.Error(exception, "Error while loading previews");
                }));
            }
            finally
            {
                // After cancellation, IsLoading is left unchanged. It stays true if an initial
                // load was cancelled, because only Dispose cancels the token.
                if (!isRefreshingPreviewOnly && !mCancellation.IsCancellationRequested)
                {
                    IsLoading = false;
                }
            }
        }

        /// <summary>
        /// Preview sources use the manager with UnsupportedFullSizeResolutionStrategy.None. Success
        /// is judged only by a non-null image, so a provider status that GetErrorMessage does not
        /// map gives a failure with a null message.
        /// </summary>
        private async Task<GetPreviewFromSourceResult> GetPreviewFromSourceAsync()
        {
            string errorMessage = null;
            BitmapSource image = null;

            if (mPreviewInfo.PreviewSource.Type == PreviewSourceType.Preview)
            {
                var previewResult =
                    await mItemPreviewsManager.GetPreviewFullSizeAsync(mPreviewInfo.PreviewSource.Preview,
                                                                       UnsupportedFullSizeResolutionStrategy.None,
                                                                       null,
                                                                       mCancellation);

                if (previewResult.IsSuccessful)
                {
                    image = previewResult.Image;
                }
                else if (previewResult.Status == GetPreviewImageStatus.FileContentNotAvailableOnDisk)
                {
                    errorMessage = "The content of the asset is not available on disk";
                }
                else
                {
                    errorMessage = "Preview is missing";
                }
            }
            else
            {
                var providerResult = await GetPreviewWithProviderAsync();
                if (providerResult.IsSuccessful)
                {
                    image = providerResult.Bitmap;
                }
                else
                {
                    errorMessage = GetErrorMessage(providerResult.Status);
                }
            }

            return new GetPreviewFromSourceResult(image, errorMessage);
        }

        /// <summary>
        /// The switch has no case for Preview, which GetPreviewFromSourceAsync handles itself. A
        /// type that matches no case returns null, the caller's IsSuccessful access then throws,
        /// and LoadImageAsync reports "Generating preview failed".
        /// </summary>
        private async Task<GeneratePreviewResult> GetPreviewWithProviderAsync()
        {
            GeneratePreviewResult result = null;
            switch (mPreviewInfo.PreviewSource.Type)
            {
                case PreviewSourceType.ImageData:
                    result = await mPreviewsProvider.GetFullSizeImageAsync(mPreviewInfo.PreviewSource.ImageData,
                                                                           mCancellation);
                    break;

                case PreviewSourceType.ImageFilePath:
                    result = await mPreviewsProvider.GetFullSizeImageAsync(mPreviewInfo.PreviewSource.ImageFilePath,
                                                                           mCancellation);
                    break;

                case PreviewSourceType.AsynImageDataProvider:
                    var providerResult = await mPreviewInfo.PreviewSource.AsyncImageDataProvider.GetImageDataAsync(mCancellation);
                    if (providerResult.HasImageData)
                    {
                        // Raw data is decoded only when its format is in the provider's supported
                        // list; otherwise the result is ImageNotSupported and no decode is
                        // attempted.
                        if (mPreviewsProvider.SupportedImageFormats.Contains(providerResult.Format))
                        {
                            result = await mPreviewsProvider.GetFullSizeImageAsync(providerResult.ImageData,
                                                                                   providerResult.Format,
                                                                                   mCancellation);
                        }
                        else
                        {
                            result = GeneratePreviewResult.Failed(ImageGenerationStatus.ImageNotSupported);
                        }
                    }
                    else if (providerResult.HasBitmap)
                    {
                        // A ready bitmap is used as it is, but only when no raw data is present,
                        // because the HasImageData branch is checked first.
                        result = GeneratePreviewResult.Successful(providerResult.Bitmap);
                    }
                    else
                    {
                        result = GeneratePreviewResult.Failed(ImageGenerationStatus.ImageMissing);
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Compares by FilePath equality with the preview's file or the image path; every other
        /// source type returns false.
        /// </summary>
        private bool ShouldRefreshPreview(FilePath filePath)
        {
            PreviewSource source = mPreviewInfo.PreviewSource;

            switch (source.Type)
            {
                case PreviewSourceType.Preview:
                    return filePath == source.Preview.FilePath;
                case PreviewSourceType.ImageFilePath:
                    return filePath == source.ImageFilePath;
            }

            return false;
        }

        /// <summary>
        /// This is async void, so callers cannot await it and every exception must be caught here.
        /// Cancellation during the delay or before the idle callback runs ends the refresh
        /// silently.
        /// </summary>
        public async void HandleFileChangedInFS(FilePath filePath)
        {
            try
            {
                if (!mShouldHandleFileChangeEvent)
                {
                    return;
                }

                if (ShouldRefreshPreview(filePath))
                {
                    // ConfigureAwait(false) can resume off the UI thread, so the reload is handed
                    // to the dispatcher instead of being called directly.
                    await Task.Delay(TimeSpan.FromSeconds(IntervalToDelayRefreshInSeconds), mCancellation)
                              .ConfigureAwait(false);

                    // The lambda discards the task from LoadImageAsync, so refresh results are
                    // reported only through the view model's state and event.
                    Action actionToExecute = () => LoadImageAsync(true);

                    mDispatcherService.OnApplicationIdle(actionToExecute, mCancellation);
                }
            }
            catch (OperationCanceledException)
            {

            }
            catch (Exception ex)
            {
                Task.Run(() =>
                {
                    sybelio.Diagnostics.Log.Error(ex, "Error while handling file changed in FS");
                });
            }
        }

        /// <summary>
        /// Statuses not listed here map to null, which LoadingPreviewFailed then carries as its
        /// message.
        /// </summary>
        private string GetErrorMessage(Model.ImageGenerationStatus status)
        {
            switch (status)
            {
                case ImageGenerationStatus.ImageNotSupported:
                    return "Preview is not supported";
                case ImageGenerationStatus.ImageNotReadable:
                    return "Preview is not readable";
                case ImageGenerationStatus.ImageMissing:
                    return "Preview is missing";
                case ImageGenerationStatus.ImageNotAccessible:
                    return "Preview is not accessible";
                case ImageGenerationStatus.PreviewSizeNotSupported:
                    return "Preview size is not supported";
            }

            return null;
        }

        private void RaiseLoadingPreviewFailed(string error)
        {
            // Copying the delegate keeps the null check and the call on the same instance if a
            // handler unsubscribes in between.
            var handlers = LoadingPreviewFailed;
            if (handlers != null)
            {
                handlers(this, new sybelio.SingleValueEventArgs<string>(error));
            }
        }

        /// <summary>
        /// Cancelling first stops pending loads and refreshes. Clearing FullSizeImage notifies
        /// bindings, so they release the bitmap.
        /// </summary>
        public void Dispose()
        {
            if (mTokenSource != null)
            {
                mTokenSource.Cancel();

                mTokenSource.Dispose();
            }

            FullSizeImage = null;

            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Pairs an image with an error message. IsSuccessful and HasFailed depend only on Image being
    /// non-null and ignore ErrorMessage.
    /// </summary>
    internal class GetPreviewFromSourceResult
    {
        public GetPreviewFromSourceResult(BitmapSource image, string errorMessage)
        {
            Image = image;
            ErrorMessage = errorMessage;
        }

        public bool IsSuccessful
        {
            get { return Image != null; }
        }

        public bool HasFailed
        {
            get { return !IsSuccessful; }
        }

        public BitmapSource Image
        {
            get;
            private set;
        }

        public string ErrorMessage
        {
            get;
            private set;
        }
    }
}
