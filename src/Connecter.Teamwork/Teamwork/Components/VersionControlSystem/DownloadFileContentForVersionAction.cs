/*
 * Downloads the stored content of one item revision and writes it to a given file path for review.
 * ExecuteCoreAsync first makes sure the target directory exists. It then fetches the content from
 * the storage provider using the item Guid, the revision hash, storage options derived from the
 * item's extension, and the revision's storage location. The fetch and the write are each timed
 * through MeasureAsync under a label. A successful fetch records FileSize and writes the bytes. An
 * unsuccessful fetch writes nothing and returns a missing-content result. Every result carries the
 * same VersionFilePath.
 */
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using sybelio.IO;
using System;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class DownloadFileContentForVersionAction : VersionControlItemActionBase<DownloadVersionFileContentResult>
    {
        private readonly IFileSystem mFileSystem;
        private readonly IStorageProvider mStorageProvider;

        public override VersionControlActionType Type
        {
            get
            {
                // The action type depends on the revision: variant revisions map to
                // DownloadVariantForReview and versions to DownloadVersionForReview; any other
                // RevisionType throws when Type is read.
                switch (this.Params.Revision.RevisionType)
                {
                    case RevisionType.Variant:
                        return VersionControlActionType.DownloadVariantForReview;
                    case RevisionType.Version:
                        return VersionControlActionType.DownloadVersionForReview;
                    default:
                        throw new NotSupportedException("RevisionType is not supported");
                }
            }
        }

        public override string Permissions => ItemPermissions.VersionControl.ReviewVersion;

        public override string Description => "Download for Review";

        public DownloadFileContentForVersionActionParams Params { get; private set; }

        /// <summary>
        /// The item from the params is passed to the base class, so the base and Params refer to
        /// the same item.
        /// </summary>
        public DownloadFileContentForVersionAction(IFileSystem fileSystem, IStorageProvider storageProvider, DownloadFileContentForVersionActionParams prms) : base(prms.Item)
        {
            this.mFileSystem = fileSystem;
            this.mStorageProvider = storageProvider;
            this.Params = prms;
        }

        protected async override Task<IVersionControlActionResult> ExecuteCoreAsync()
        {
            // The directory is created synchronously before any content is fetched, so it remains
            // even when the fetch later reports missing content.
            this.mFileSystem.CreateDirectoryIfNotExists(this.Params.VersionFilePath.DirectoryPath);

            return await this.DownloadVersionFileAsync().ConfigureAwait(false);
        }

        private async Task<DownloadVersionFileContentResult> DownloadVersionFileAsync()
        {
            DownloadVersionFileContentResult result = null;

            var getFileContentResult = await this.GetFileContentForVersionAsync().ConfigureAwait(false);

            // An unsuccessful fetch is not treated as an exception: no file is written and the
            // result is flagged as missing content.
            if (getFileContentResult.IsSuccessful)
            {
                // FileSize is taken from the content's Length before the write, so it is already
                // set if the write then throws.
                this.FileSize = getFileContentResult.FileContent.Length;

                await this.SaveFileToDiskAsync(getFileContentResult).ConfigureAwait(false);

                result = DownloadVersionFileContentResult.Successful(this.Params.VersionFilePath);
            }
            else
            {
                result = DownloadVersionFileContentResult.WithMissingContent(this.Params.VersionFilePath);
            }

            return result;
        }

        private Task<DownloadFileContentResult> GetFileContentForVersionAsync()
        {
            // The storage options depend only on the item's extension, so items with the same
            // extension are fetched with the same options.
            return this.MeasureAsync("Download content", () =>
                                        this.mStorageProvider.GetContentAsync(this.Params.Item.Guid,
                                                                              this.Params.Revision.Hash,
                                                                              ContentStoragePolicy.GetStorageOptions(this.Params.Item.Extension),
                                                                              this.Params.Revision.StorageLocation)
             );
        }

        private Task SaveFileToDiskAsync(DownloadFileContentResult getFileContentResult)
        {
            // The file is written at exactly VersionFilePath, whose parent directory was created
            // in ExecuteCoreAsync.
            return this.MeasureAsync("Save file to file system", () =>
                                        this.mFileSystem.WriteDataToFileAsync(this.Params.VersionFilePath, getFileContentResult.FileContent)
            );
        }

        protected override IVersionControlActionResult GetCancelledResult()
        {
            return DownloadVersionFileContentResult.Cancelled(this.Params.VersionFilePath);
        }

        /// <summary>
        /// The exception itself is dropped; the failed result carries only the target file path.
        /// </summary>
        protected override IVersionControlActionResult GetFailedResult(Exception ex)
        {
            return DownloadVersionFileContentResult.Failed(this.Params.VersionFilePath);
        }

        protected override string GetStatusMessage(DownloadVersionFileContentResult result)
        {
            // Any status without a case here, such as a successful one, leaves the message null.
            string errorMessage = null;

            switch (result.Status)
            {
                case DownloadVersionFileContentStatus.MissingFileContent:
                    errorMessage = "Content is missing";
                    break;
                case DownloadVersionFileContentStatus.VersionDownloadsDirectoryNotSet:
                    errorMessage = "Version directory is not set";
                    break;
                // FailedWithUnexpectedError deliberately gets a generic message instead of a specific
                // one.
                case DownloadVersionFileContentStatus.FailedWithUnexpectedError:
                    errorMessage = "Unexpected error occured";
                    break;
            }

            return errorMessage;
        }
    }

    /// <summary>
    /// Immutable input for the download: the item, the revision to fetch, and the file path where
    /// the content is saved.
    /// </summary>
    public class DownloadFileContentForVersionActionParams
    {
        public IBaseItem Item { get; private set; }
        public IRevisionDetails Revision { get; private set; }
        public FilePath VersionFilePath { get; private set; }

        public DownloadFileContentForVersionActionParams(IBaseItem item, IRevisionDetails revision, FilePath versionFilePath)
        {
            this.Item = item;
            this.Revision = revision;
            this.VersionFilePath = versionFilePath;
        }
    }
}
