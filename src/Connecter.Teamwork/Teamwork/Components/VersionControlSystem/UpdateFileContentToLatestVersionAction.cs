/*
 * Brings an item's local file to the content of a chosen version, which may or may not be the
 * latest; Description tells the two cases apart by version number. ExecuteCoreAsync checks that a
 * version was given, then hashes the local file with SHA-256 and skips the download when it
 * already matches the version's hash. Otherwise it delegates to
 * DownloadAndUpdateFileContentToVersionAction, passing itself as the activity logger so the
 * download timing is recorded with this action's activities. A successful download sets FileSize
 * from the written bytes; a failed one yields a missing-content result.
 */
using Connecter.Cryptography;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Runtime;
using sybelio.IO;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class UpdateFileContentToLatestVersionAction
        : VersionControlItemActionBase<RevertFileContentToVersionResult>
    {
        readonly IFileSystem mFileSystem;
        readonly IStorageProvider mStorageProvider;
        readonly UpdateFileContentToLatestVersionActionParams mParams;

        IVersionDetails Version
        {
            get
            {
                // Null when the item has no version to update to; PerformValidations rejects that
                // case before the execution path reads it.
                return this.mParams.VersionDetails;
            }
        }

        public override VersionControlActionType Type
        {
            get
            {
                return VersionControlActionType.UpdateFileContentToVersion;
            }
        }

        public override string Permissions
        {
            get
            {
                return ItemPermissions.VersionControl.updateToLatestVersion;
            }
        }

        public override string Description
        {
            get
            {
                // Example: if the item's last version number is 4, a target of 4 reads "Update to
                // the Latest Version" and a target of 2 reads "Update to Version".
                if (this.Item.GetLastVersionNumber() == this.Version.VersionNumber)
                {
                    return "Update to the Latest Version";
                }

                else
                {
                    return "Update to Version";
                }
            }
        }

        public UpdateFileContentToLatestVersionAction(IFileSystem fileSystem, IStorageProvider storageProvider, UpdateFileContentToLatestVersionActionParams prms)
            : base(prms.Item)
        {
            this.mFileSystem = fileSystem;
            this.mStorageProvider = storageProvider;
            this.mParams = prms;
        }

        protected override async Task<IVersionControlActionResult> ExecuteCoreAsync()
        {
            this.PerformValidations();
            RevertFileContentToVersionResult result = null;

            if (this.IsFileContentAlreadyVersion())
            {
                result = RevertFileContentToVersionResult.ContentIsAlreadyLatestVersion(Item.Guid);
            }
            else
            {
                UpdateFileContentToVersionResult contentResult = await UpdateFileContentAsync().ConfigureAwait(false);

                if (contentResult.IsSuccessful)
                {
                    // The size comes from the downloaded bytes rather than from the version's
                    // stored size.
                    this.FileSize = contentResult.FileContent.Length;
                    result = RevertFileContentToVersionResult.Successful(Item.Guid);
                }
                else
                {
                    // A failed download is reported as missing content rather than thrown, and the
                    // local file is left as it was.
                    result = RevertFileContentToVersionResult.WithMissingContent(Item.Guid);
                }
            }

            return result;
        }

        private void PerformValidations()
        {
            this.AddActivity("Performing validations");

            if (this.Version == null)
            {
                // Thrown before any file or storage access, so an unversioned item never has its
                // local file touched.
                throw new InvalidOperationException("Reverting to version failed, the asset is not versioned");
            }
        }

        private bool IsFileContentAlreadyVersion()
        {
            // A missing local file counts as not matching, so the content is downloaded and
            // written.
            if (this.mFileSystem.FileExists(this.Item.FilePath))
            {
                var currentFileHash = HashGenerators.SHA256.GenerateFileHash<SHA256Hash>(this.mFileSystem, this.Item.FilePath);

                // Matching the version's hash avoids a download when the file already holds this
                // version.
                if (currentFileHash == this.Version.Hash)
                {
                    return true;
                }
            }

            return false;
        }

        private async Task<UpdateFileContentToVersionResult> UpdateFileContentAsync()
        {
            // Passing this as the logger works because the base action implements IActivityLogger.
            var action = new DownloadAndUpdateFileContentToVersionAction(this.mFileSystem, this, this.mStorageProvider, new DownloadAndUpdateFileContentToVersionActionParams(Item, this.Version));
            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        protected override IVersionControlActionResult GetCancelledResult()
        {
            return RevertFileContentToVersionResult.Cancelled(this.Item.Guid);
        }

        protected override IVersionControlActionResult GetFailedResult(Exception ex)
        {
            return RevertFileContentToVersionResult.Failed(this.Item.Guid);
        }

        protected override string GetStatusMessage(RevertFileContentToVersionResult result)
		{
			switch (result.Status)
			{
                case RevertFileContentToVersionStatus.ContentNotFound:
                return "Content not found";

                case RevertFileContentToVersionStatus.FailedWithUnexpectedError:
                return "Unexpected error occured";

                case RevertFileContentToVersionStatus.ContentIsSameAsVersion:
                // The wording of this message depends on whether the target is the item's last
                // version.
                if (this.Item.GetLastVersion() == this.Version)
                {
                    return "File content is already the latest version";
                }
                else
                {
                    return "File content is already this version";
                }

                default:
                return null;
            }
		}
    }

}
