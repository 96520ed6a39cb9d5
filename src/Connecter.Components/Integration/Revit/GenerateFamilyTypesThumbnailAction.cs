/*
 * Produces per-type preview thumbnails for one Revit family file, serving them from a cache when
 * the cached entry still matches the file on disk, and otherwise generating them fresh. For fresh
 * generation, ExecuteAsync checks that the file content is on disk, sends an integration message
 * naming the family file and a temporary output directory, then turns each image listed in the
 * response into a thumbnail. Successful fresh results are written back to the cache in the
 * background. Every step shares the cancellation token, file path and options captured at
 * construction, so each instance handles exactly one family file request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Components.Integration.Revit
{
    /// <summary>
    /// Runs one thumbnail request for a single family file; all request parameters are fixed in the
    /// constructor.
    /// </summary>
    internal class GenerateFamilyTypesThumbnailAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly ISettingsManager mSettingsManager;
        private readonly IRevitMessageSender mMessageSender;
        private readonly IPreviewsGenerator mPreviewsGenerator;
        private readonly IFileContentService mFileContentService;
        private readonly ICachedRevitFileInfoDataProvider mCachedRevitFileInfoDataProvider;
        private readonly FilePath mFamilyFilePath;
        private readonly ServiceMode mServiceMode;
        private readonly int mRelativePixelSize;
        private readonly ServiceCachingOptions mCachingOptions;
        private readonly CancellationToken mCancellation;

        /// <summary>
        /// Copies the collaborators and the request parameters into readonly fields, so the later
        /// steps all read the same path, mode, size, caching options and token.
        /// </summary>
        public GenerateFamilyTypesThumbnailAction(
            IFileSystem fileSystem,
            ISettingsManager settingsManager,
            IRevitMessageSender messageSender,
            IPreviewsGenerator previewsGenerator,
            IFileContentService fileContentService,
            ICachedRevitFileInfoDataProvider cachedRevitFileInfoDataProvider,
            GenerateFamilyTypesThumbnailActionParams prms)
        {
            mFileSystem = fileSystem;
            mMessageSender = messageSender;
            mSettingsManager = settingsManager;
            mPreviewsGenerator = previewsGenerator;
            mFileContentService = fileContentService;
            mCachedRevitFileInfoDataProvider = cachedRevitFileInfoDataProvider;
            mFamilyFilePath = prms.FamilyFilePath;
            mCancellation = prms.Cancellation;
            mServiceMode = prms.ServiceMode;
            mCachingOptions = prms.CachingOptions;
            mRelativePixelSize = prms.RelativePixelSize;
        }

        public async Task<GenerateRevitFamilyTypesPreviewsResult> ExecuteAsync()
        {
            GenerateRevitFamilyTypesPreviewsResult result = null;
            // Stays true unless a matching cache entry was found, in which case Revit is not
            // contacted at all.
            var useCachedResults = true;

            // With DoNotCache the cache is never read, so the previews are always generated
            // afresh.
            if (mCachingOptions != ServiceCachingOptions.DoNotCache)
            {
                GetPreviewsFromCacheResult<FamilyPreviewData> previewsFromCache =
                    await GetPreviewsFromCacheAsync().ConfigureAwait(false);

                if (previewsFromCache.IsSuccessful)
                {
                    result = GenerateRevitFamilyTypesPreviewsResult.Successful(previewsFromCache.Previews);
                    useCachedResults = false;
                }
            }

            if (useCachedResults)
            {
                // Checked here so a request cancelled during the cache lookup does not go on to
                // query disk availability or contact Revit.
                mCancellation.ThrowIfCancellationRequested();

                bool isAvailableOnDisk = await mFileContentService
                    .IsContentAvailableOnDiskAsync(mFamilyFilePath, mCancellation)
                    .ConfigureAwait(false);

                if (isAvailableOnDisk)
                {
                    result = await GetPreviewsFromRevitAsync().ConfigureAwait(false);

                    if (result.IsSuccessful)
                    {
                        // The returned task is not awaited, so ExecuteAsync returns the previews
                        // without waiting for the cache write; caching errors are logged inside
                        // that task and never reach the caller.
                        CacheThumbnailsAsync(result.Previews);
                    }
                }
                else
                {
                    // Nothing is generated when the content is not on disk; the caller gets a
                    // distinct result rather than a generic failure.
                    result = GenerateRevitFamilyTypesPreviewsResult.FileContentNotAvailableOnDisk;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns Failed unless the cache object is valid and its stored file identity equals the
        /// current identity of the family file, so a file changed since caching is regenerated.
        /// </summary>
        private async Task<GetPreviewsFromCacheResult<FamilyPreviewData>> GetPreviewsFromCacheAsync()
        {
            GetPreviewsFromCacheResult<FamilyPreviewData> result = null;

            RevitCachedFileInfo<RevitCachedFamilyTypesThumbnailsData> previewsFileInfo =
                await mCachedRevitFileInfoDataProvider
                    .GetCachedFamilyTypesThumbnailsAsync(mFamilyFilePath, mCancellation)
                    .ConfigureAwait(false);

            if (previewsFileInfo.IsValidCacheObject)
            {
                FileIdentity fileIdentity = mFileSystem.GetFileIdentity(mFamilyFilePath, false);
                mCancellation.ThrowIfCancellationRequested();

                // Comparing identities ties the cached previews to the exact file state they were
                // made from.
                if (fileIdentity == previewsFileInfo.Data.FileIdentity)
                {
                    result = GetPreviewsFromCacheResult.Successful(previewsFileInfo.Data.Previews);
                }
            }

            return result ?? GetPreviewsFromCacheResult<FamilyPreviewData>.Failed;
        }

        /// <summary>
        /// Runs the generation on the thread pool; because the token is passed to Task.Run, a
        /// request cancelled before the work starts produces a cancelled task.
        /// </summary>
        private Task<GenerateRevitFamilyTypesPreviewsResult> GetPreviewsFromRevitAsync()
        {
            return Task.Run(async () =>
            {
                GenerateRevitFamilyTypesPreviewsResult result;

                // A missing file is reported as a failure without creating a temp directory or
                // sending a message.
                if (mFileSystem.FileExists(mFamilyFilePath))
                {
                    DirectoryPath previewsDirectoryPath = mSettingsManager.GetRandomTempDataDirectory();

                    // The response is processed inside this scope, so the image files written into
                    // the temp directory are read before the scope is disposed.
                    using (DirectoryUsageScope scope =
                        mFileSystem.GetOrCreateDirectoryForTemporaryUse(previewsDirectoryPath))
                    {
                        SendIntegrationMessageResult<GetFamilyTypesPreviewsResponse> sendMessageResponse =
                            await SendMessageAsync(previewsDirectoryPath).ConfigureAwait(false);

                        result = await ProcessResponseAsync(sendMessageResponse).ConfigureAwait(false);
                    }
                }
                else
                {
                    result = GenerateRevitFamilyTypesPreviewsResult.Failed("Cannot generate previews for missing file");
                }

                return result;
            }, mCancellation);
        }

        /// <summary>
        /// Maps the send result: on success the listed images are converted into thumbnails;
        /// otherwise ServiceUnavailable becomes ServiceNotAvailable and any other failure carries
        /// the error message from the response.
        /// </summary>
        private async Task<GenerateRevitFamilyTypesPreviewsResult> ProcessResponseAsync(
            SendIntegrationMessageResult<GetFamilyTypesPreviewsResponse> sendMessageResponse)
        {
            GenerateRevitFamilyTypesPreviewsResult result;

            if (sendMessageResponse.IsSuccessful)
            {
                mCancellation.ThrowIfCancellationRequested();
                result = await GetPreviewsAsync(sendMessageResponse.Response.Previews).ConfigureAwait(false);
            }
            else
            {
                if (sendMessageResponse.Status == SendIntegrationMessageStatus.ServiceUnavailable)
                {
                    result = GenerateRevitFamilyTypesPreviewsResult.ServiceNotAvailable;
                }
                else
                {
                    result = GenerateRevitFamilyTypesPreviewsResult.Failed(
                        sendMessageResponse.ErrorResponse.ErrorMessage);
                }
            }

            return result;
        }

        /// <summary>
        /// Turns each preview file from the response into a thumbnail; one bad image does not abort
        /// the rest. For example, with three previews where one throws, the result is successful
        /// with two previews and one error is logged. An empty array, or one where every preview
        /// fails, yields Failed.
        /// </summary>
        private async Task<GenerateRevitFamilyTypesPreviewsResult> GetPreviewsAsync(
            FamilyTypePreviewDTO[] previews)
        {
            var getPreviewsresult = new List<GetPreviewResult>();

            var options = 
                ThumbnailGenerationOptions.WithQuality(230);

            foreach (FamilyTypePreviewDTO preview in previews)
            {
                try
                {
                    // Because the catch below takes any exception, a cancellation raised during
                    // this call is recorded as a failed preview rather than ending the loop.
                    ThumbnailData thumbnailData = await mPreviewsGenerator
                        .GenerateThumbnailPreviewForAsync(preview.PreviewFullPath.ToFilePath(), mCancellation, options)
                        .ConfigureAwait(false);

                    // A null bitmap means the generator reported a status instead of an image;
                    // FailedFrom turns that status into a message.
                    if (thumbnailData.Bitmap != null)
                    {
                        BitmapSource resultBitmap = RevitImageProcessor.ModifyBitmap(
                            thumbnailData.Bitmap,
                            256,
                            26);
                        getPreviewsresult.Add(GetPreviewResult.Successful(
                            new FamilyPreviewData(preview.FamilyTypeName, resultBitmap)));
                    }
                    else
                    {
                        // The family type name is carried only on successful entries; failed
                        // entries keep just an error.
                        getPreviewsresult.Add(GetPreviewResult.FailedFrom(thumbnailData));
                    }
                }
                catch (Exception ex)
                {
                    getPreviewsresult.Add(GetPreviewResult.Failed(ex));
                }
            }

            LogFailedResults(getPreviewsresult);

            GenerateRevitFamilyTypesPreviewsResult result;

            // Partial success counts as success; only successful preview data is passed on, so
            // failed types are simply absent from the result.
            if (getPreviewsresult.Any(r => r.IsSuccessful))
            {
                var resultPreviews = getPreviewsresult
                    .Where(r => r.IsSuccessful)
                    .Select(r => r.PreviewData)
                    .ToArray();

                result = GenerateRevitFamilyTypesPreviewsResult.Successful(resultPreviews);
            }
            else
            {
                result = GenerateRevitFamilyTypesPreviewsResult.Failed("Generating previews failed");
            }

            return result;
        }

        /// <summary>
        /// Logs each failed entry, with the exception when one was caught, otherwise with the
        /// status-derived message.
        /// </summary>
        private void LogFailedResults(List<GetPreviewResult> familyPreviewDataList)
        {
            foreach (GetPreviewResult result in familyPreviewDataList.Where(r => r.HasFailed))
            {
                if (result.Exception != null)
                {
                    Log.Error(result.Exception, "Error while generating previews");
                }
                else
                {
                    Log.Error("Error while generating previews: {0}", result.ErrorMessage);
                }
            }
        }

        /// <summary>
        /// Internal class to store the result of generating preview.
        /// </summary>
        private class GetPreviewResult
        {
            /// <summary>
            /// Exception when generating preview failed.
            /// Null if bitmap is null or generation failed for other reason.
            /// </summary>
            public Exception Exception { get; private set; }

            public FamilyPreviewData PreviewData { get; private set; }

            public bool HasFailed => !IsSuccessful;

            /// <summary>
            /// Success is defined by the absence of both an exception and a message, so the
            /// Successful factory needs to set neither.
            /// </summary>
            public bool IsSuccessful => Exception == null && StringUtil.IsNullOrEmpty(ErrorMessage);

            public string ErrorMessage { get; private set; }

            private GetPreviewResult()
            {
            }

            /// <summary>
            /// ImageNotAvailable and NotReadableFromFile share one message; any status not listed
            /// falls to the generic message.
            /// </summary>
            internal static GetPreviewResult FailedFrom(ThumbnailData thumbnailData)
            {
                switch (thumbnailData.Status)
                {
                    case GetThumbnailStatus.ImageNotAvailable:
                    case GetThumbnailStatus.NotReadableFromFile:
                        return new GetPreviewResult {ErrorMessage = "Image not readable"};

                    case GetThumbnailStatus.FileContentNotAvailableOnDisk:
                        return new GetPreviewResult {ErrorMessage = "The content of the asset is not available on disk"};

                    default:
                        return new GetPreviewResult {ErrorMessage = "Unexpected error occured"};
                }
            }

            internal static GetPreviewResult Failed(Exception ex)
            {
                return new GetPreviewResult { Exception = ex };
            }

            internal static GetPreviewResult Successful(FamilyPreviewData familyPreviewData)
            {
                return new GetPreviewResult { PreviewData = familyPreviewData };
            }
        }

        /// <summary>
        /// Builds the request naming the family file and the directory where the previews should be
        /// written, together with settings carrying the relative pixel size.
        /// </summary>
        private IntegrationMessage CreateMessage(DirectoryPath previewsDirectoryPath)
        {
            var settings = new PreviewsSettings(mRelativePixelSize);

            return IntegrationMessage.FromObject(
                new GetFamilyTypesPreviews(
                    mFamilyFilePath.ToString(),
                    previewsDirectoryPath.ToString(),
                    settings));
        }

        /// <summary>
        /// Sends the message in the configured service mode; the returned result is handed
        /// unchanged to ProcessResponseAsync.
        /// </summary>
        private async Task<SendIntegrationMessageResult<GetFamilyTypesPreviewsResponse>> SendMessageAsync(
            DirectoryPath previewsDirectoryPath)
        {
            IntegrationMessage message = CreateMessage(previewsDirectoryPath);

            SendIntegrationMessageResult<GetFamilyTypesPreviewsResponse> result =
                await mMessageSender.SendMessageAsync<GetFamilyTypesPreviewsResponse>(
                    message,
                    mServiceMode,
                    mCancellation).ConfigureAwait(false);

            return result;
        }

        /// <summary>
        /// Reads the file identity again at caching time and stores it with the previews, so
        /// GetPreviewsFromCacheAsync can later detect whether the file has changed since.
        /// </summary>
        private Task CacheThumbnailsAsync(IEnumerable<FamilyPreviewData> previews)
        {
            return Task.Run(async () =>
            {
                try
                {
                    FileIdentity fileIdentity = mFileSystem.GetFileIdentity(mFamilyFilePath, false);

                    RevitCachedFamilyTypesThumbnailsData cachedData =
                        RevitCachedFamilyTypesThumbnailsData.WithPreviews(fileIdentity, previews);

                    await mCachedRevitFileInfoDataProvider
                        .UpdateRevitFamilyTypesThumbnailsAsync(mFamilyFilePath, cachedData).ConfigureAwait(false);
                }
                catch (Exception exc)
                {
                    Log.Error(exc, "Error while caching thumbnails");
                }
            });
        }
    }
}
