/*
 * Downloads the stored content of one item version and writes it over the item's local file.
 * ExecuteAsync first fetches the bytes from the storage provider, timed under a "Download content"
 * activity. Only when that succeeds does it create the file's directory and write the data. A
 * failed download leaves the local file untouched and yields a Failed result.
 */
using System;
using Connecter.Model.BusinessObjects;
using Connecter.DataAccess;
using Connecter.Model;
using System.Threading.Tasks;
using sybelio.IO;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class DownloadAndUpdateFileContentToVersionAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly IActivityLogger mActivityLogger;
        private readonly IStorageProvider mStorageProvider;
        private readonly DownloadAndUpdateFileContentToVersionActionParams mParams;

        public DownloadAndUpdateFileContentToVersionAction(IFileSystem fileSystem, IActivityLogger activityLogger, IStorageProvider storageProvider, DownloadAndUpdateFileContentToVersionActionParams prms)
        {
            this.mFileSystem = fileSystem;
            this.mActivityLogger = activityLogger;
            this.mStorageProvider = storageProvider;
            this.mParams = prms;
        }

        public async Task<UpdateFileContentToVersionResult> ExecuteAsync()
        {
            DownloadFileContentResult result = await this.GetFileContentForVersionAsync().ConfigureAwait(false);
            if (result.IsSuccessful)
            {
                // The directory is created before the write so that a file whose folder is missing
                // locally can still be written.
                this.mFileSystem.CreateDirectoryIfNotExists(this.mParams.Item.FilePath.DirectoryPath);
                this.mFileSystem.WriteDataToFile(this.mParams.Item.FilePath, result.FileContent);

                // The content is returned so callers can read its length, as the update action
                // does when it sets FileSize.
                return UpdateFileContentToVersionResult.Successful(result.FileContent);
            }

            return UpdateFileContentToVersionResult.Failed();
        }

        private Task<DownloadFileContentResult> GetFileContentForVersionAsync()
        {
            return this.mActivityLogger.MeasureAsync("Download content", () =>
            {
                return this.mStorageProvider.GetContentAsync(this.mParams.Item.Guid, this.mParams.VersionDetails.Hash, ContentStoragePolicy.GetStorageOptions(this.mParams.Item.Extension), this.mParams.VersionDetails.StorageLocation);
            });
		}
	}
}
