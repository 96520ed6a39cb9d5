/*
 * Prepares older revisions of one item for viewing side by side. A requested revision is reused
 * from the downloads directory when its file there already matches the revision's SHA-256 hash;
 * otherwise it is downloaded through the shared batch executor. ExecuteAsync drives the flow and
 * calls ReviewRevision once per revision, one after another. ReviewRevision either accepts the
 * existing copy or downloads the revision and turns the download status into a per-revision
 * result. When at least one revision is available, those files and the item's own file go to the
 * current-state service for isolated viewing, and a review-mode event is published.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Cryptography;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    class ReviewVersionAction
    {
        readonly IFileSystem mFileSystem;
        readonly IStorageProvider mStorageProvider;
        readonly ICurrentStateService mCurrentStateService;
        readonly VersionControlActionsBatchExecutor mBatchExecutor;
        readonly ReviewVersionActionParams mParams;
        /// <summary>
        /// ExecuteAsync enumerates this sequence once, in a single foreach.
        /// </summary>
        IEnumerable<IRevisionDetails> Revisions => mParams.Revisions;

        public ReviewVersionAction(IFileSystem fileSystem, IStorageProvider storageProvider, ICurrentStateService currentStateService, VersionControlActionsBatchExecutor batchExecutor, ReviewVersionActionParams prms)
        {
            mFileSystem = fileSystem;
            mStorageProvider = storageProvider;
            mCurrentStateService = currentStateService;
            mBatchExecutor = batchExecutor;
            mParams = prms;
        }

        /// <summary>
        /// When the downloads directory is absent, this returns a missing-directory result without
        /// looking at any revision. Any exception, including the NotSupportedException thrown by
        /// ProcessDownloadResult, is logged and becomes FailedWithUnexpectedError.
        /// </summary>
        public async Task<ReviewVersionsResult> ExecuteAsync()
        {
            ReviewVersionsResult result = null;

            try
            {
                var versionDownloadsDirectoryExists = await mFileSystem.DirectoryExistsAsync(mParams.VersionDownloadsDirectoryPath).ConfigureAwait(false);
                if (!versionDownloadsDirectoryExists)
                {
                    result = ReviewVersionsResult.VersionDownloadsDirectoryMissing();
                }
                else
                {
                    var reviewResults = new List<ReviewVersionResult>();
                    // Revisions are awaited one at a time, so reviewResults keeps the input order.
                    foreach (var revisionDetails in Revisions)
                    {
                        var reviewResult = await ReviewRevision(revisionDetails).ConfigureAwait(false);
                        reviewResults.Add(reviewResult);
                    }

                    // Only successful results contribute paths. For example, if two of three
                    // revisions succeed, two paths are kept, and adding the item's own file makes
                    // three.
                    var revisionDownloadPaths = reviewResults.Where(r => r.IsSuccessful).Select(r => r.RevisionFilePath).ToList();
                    if (revisionDownloadPaths.Any())
                    {
                        revisionDownloadPaths.Add(mParams.Item.FilePath);
                        mCurrentStateService.EnterIsolateViewItemsModeAsync(revisionDownloadPaths);
                        MessageBus.PublishEventAsync(new RevisionReviewModeEntered());

                        // The overall result counts as successful if even one revision succeeded,
                        // and it still carries the failed and cancelled results.
                        result = ReviewVersionsResult.Succesful(reviewResults);
                    }
                    else
                    {
                        // Reached when no revision succeeded, which includes the case of an empty
                        // Revisions sequence.
                        result = ReviewVersionsResult.Failed(reviewResults);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Error while reviewing version");
                result = ReviewVersionsResult.FailedWithUnexpectedError();
            }

            return result;
        }

        async Task<ReviewVersionResult> ReviewRevision(IRevisionDetails revisionDetails)
        {
            ReviewVersionResult result;

            // The same path serves as the cache check and as the download target, so a later
            // review of the same revision can find the file there.
            var versionFilePath = ItemDownloadLocationProvider.GetDownloadFilePath(mParams.VersionDownloadsDirectoryPath, mParams.Item, revisionDetails);

            var revisionAlreadyDownloaded = await IsRevisionAlreadyDownloadedAsync(versionFilePath, revisionDetails).ConfigureAwait(false);
            if (revisionAlreadyDownloaded)
            {
                result = ReviewVersionResult.Succesful(versionFilePath);
            }
            else
            {
                result = await DownloadRevisionAsync(versionFilePath, revisionDetails).ConfigureAwait(false);
            }

            return result;
        }

        async Task<bool> IsRevisionAlreadyDownloadedAsync(FilePath versionFilePath, IRevisionDetails revisionDetails)
        {
            var upToDate = false;

            // A missing file, or an existing file whose hash differs from the revision's, returns
            // false and sends the revision to DownloadRevisionAsync.
            var fileAlreadyExists = mFileSystem.FileExists(versionFilePath);
            if (fileAlreadyExists)
            {
                var hash = await HashGenerators.SHA256.GenerateFileHashAsync(mFileSystem, versionFilePath).ConfigureAwait(false);
                upToDate = hash == revisionDetails.Hash;
            }

            return upToDate;
        }

        async Task<ReviewVersionResult> DownloadRevisionAsync(FilePath versionFilePath, IRevisionDetails revisionDetails)
        {
            var result = await DownloadRevisionContentAsync(versionFilePath, revisionDetails).ConfigureAwait(false);
            return ProcessDownloadResult(result);
        }

        async Task<DownloadVersionFileContentResult> DownloadRevisionContentAsync(FilePath versionFilePath, IRevisionDetails revisionDetails)
        {
            var downloadAction = new DownloadFileContentForVersionAction(mFileSystem, mStorageProvider, new DownloadFileContentForVersionActionParams(mParams.Item, revisionDetails, versionFilePath));
            // The download runs through the shared batch executor rather than directly, and its
            // typed result is then mapped by ProcessDownloadResult.
            return await mBatchExecutor.ExecuteAsync<DownloadVersionFileContentResult>(downloadAction).ConfigureAwait(false);
        }

        ReviewVersionResult ProcessDownloadResult(DownloadVersionFileContentResult downloadResult)
        {
            ReviewVersionResult result = null;
            // FailedWithUnexpectedError maps to a plain failure, and any other status
            // throws, which ExecuteAsync reports as an unexpected error.
            switch (downloadResult.Status)
            {
                case DownloadVersionFileContentStatus.Successful:
                    // Uses the path reported by the download result, not the versionFilePath that
                    // ReviewRevision computed.
                    result = ReviewVersionResult.Succesful(downloadResult.FilePath);
                    break;
                case DownloadVersionFileContentStatus.Cancelled:
                    result = ReviewVersionResult.Cancelled();
                    break;
                case DownloadVersionFileContentStatus.MissingFileContent:
                    result = ReviewVersionResult.WithMissingContent();
                    break;
                case DownloadVersionFileContentStatus.FailedWithUnexpectedError:
                    result = ReviewVersionResult.Failed();
                    break;
                default:
                    throw new System.NotSupportedException("DownloadFileContentStatus not supported");
            }

            return result;
        }
    }
}
