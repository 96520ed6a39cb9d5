/*
 * Makes the content of a stored revision available at a target file path, skipping the download
 * when the file there already matches. ExecuteAsync first calls IsRevisionAlreadyDownloadedAsync,
 * which compares the file's SHA-256 hash with the revision's recorded hash. If they differ,
 * DownloadRevisionContentAsync hands a new DownloadFileContentForVersionAction to the shared batch
 * executor. Any exception is logged and turned into a failed result for the same path, so callers
 * get a result object instead of an exception.
 */
using System;
using System.Threading.Tasks;
using Connecter.Cryptography;
using Connecter.IO;
using Connecter.Model.Items;
using sybelio.IO;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class GetRevisionContentAction
    {
        private readonly sybelio.IO.IFileSystem mFileSystem;
        private readonly IStorageProvider mStorageProvider;
        private readonly VersionControlActionsBatchExecutor mBatchExecutor;
        private readonly DownloadFileContentForVersionActionParams mParams;

        private FilePath RevisionFilePath => mParams.VersionFilePath;
        private Connecter.Model.BusinessObjects.IRevisionDetails RevisionDetails => mParams.Revision;

        public GetRevisionContentAction(sybelio.IO.IFileSystem fileSystem, IStorageProvider storageProvider, VersionControlActionsBatchExecutor batchExecutor, DownloadFileContentForVersionActionParams prms)
        {
            mFileSystem = fileSystem;
            mStorageProvider = storageProvider;
            mBatchExecutor = batchExecutor;
            mParams = prms;
        }
        
        /// <summary>
        /// When the local file already matches, this returns Successful(path) without touching
        /// storage. A mismatch, such as an edited or partly written file, leads to a fresh download
        /// to the same path.
        /// </summary>
        public async Task<DownloadVersionFileContentResult> ExecuteAsync()
        {
            DownloadVersionFileContentResult downloadVersionFileContentResult;
            try
            {
                var isRevisionAlreadyDownloaded = await IsRevisionAlreadyDownloadedAsync(RevisionFilePath, RevisionDetails).ConfigureAwait(false);
                
                if (!isRevisionAlreadyDownloaded)
                {
                    downloadVersionFileContentResult = await DownloadRevisionContentAsync(RevisionFilePath, RevisionDetails).ConfigureAwait(false);
                }
                else
                {
                    downloadVersionFileContentResult = DownloadVersionFileContentResult.Successful(RevisionFilePath);
                }
            }
            catch (Exception ex)
            {
                // Errors from hashing and from downloading both land here; the failed result still
                // carries the requested path, so the caller can tell which revision failed.
                sybelio.Diagnostics.Log.Error(ex, "Error while downloading revision");

                downloadVersionFileContentResult = DownloadVersionFileContentResult.Failed(RevisionFilePath);
            }

            return downloadVersionFileContentResult;
        }

        /// <summary>
        /// A missing file counts as not downloaded. The computed hash is compared with the stored
        /// Hash using ==, so both values must be in the same form to match.
        /// </summary>
        private async Task<bool> IsRevisionAlreadyDownloadedAsync(FilePath versionFilePath, Connecter.Model.BusinessObjects.IRevisionDetails revisionDetails)
        {
            var isRevisionAlreadyDownloaded = false;
            if (mFileSystem.FileExists(versionFilePath))
            {
                var downloadedFileHash = await
                    HashGenerators.SHA256.GenerateFileHashAsync(mFileSystem, versionFilePath).ConfigureAwait(false);

                isRevisionAlreadyDownloaded = (downloadedFileHash == revisionDetails.Hash);
            }

            return isRevisionAlreadyDownloaded;
        }

        private async Task<DownloadVersionFileContentResult> DownloadRevisionContentAsync(FilePath versionFilePath, Connecter.Model.BusinessObjects.IRevisionDetails revisionDetails)
        {
            // Builds new params from the item and the given revision and path instead of reusing
            // mParams. The batch executor's result becomes this action's result unchanged.
            var action = new DownloadFileContentForVersionAction(mFileSystem, mStorageProvider, new DownloadFileContentForVersionActionParams(mParams.Item, revisionDetails, versionFilePath));
            return await mBatchExecutor.ExecuteAsync<DownloadVersionFileContentResult>(action).ConfigureAwait(false);
        }
    }
}
