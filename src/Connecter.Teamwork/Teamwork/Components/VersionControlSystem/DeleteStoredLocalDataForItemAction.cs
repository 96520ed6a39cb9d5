/*
 * Deletes the locally stored download directory of one item, locating it from a version-downloads
 * root path and the item's Guid. The directory is checked first and deleted only if it exists. Any
 * exception is logged and not rethrown, so the returned task completes normally even when the
 * deletion fails.
 */
using Connecter.IO;
using System;
using System.Threading.Tasks;
using sybelio.IO;
using sybelio.Diagnostics;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class DeleteStoredLocalDataForItemAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly DeleteStoredLocalDataForItemActionParams mParams;

        public DeleteStoredLocalDataForItemAction(IFileSystem fileSystem, DeleteStoredLocalDataForItemActionParams prms)
        {
            this.mFileSystem = fileSystem;
            this.mParams = prms;
        }

        public async Task ExecuteAsync()
        {
            try
            {
                var itemDataDownloadsDir = this.GetItemDataDownloadsDirectory();

                var itemDataDownloadsDirExists = await this.mFileSystem.DirectoryExistsAsync(itemDataDownloadsDir)
                                                                      .ConfigureAwait(false);
                // A missing directory is not an error: nothing is deleted and nothing is logged.
                if (itemDataDownloadsDirExists)
                {
                    await this.mFileSystem.DeleteDirectoryAsync(itemDataDownloadsDir, false, false)
                                         .ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // Failures in resolving the path, checking it or deleting it all end up here, and
                // the caller gets no indication of them.
                Log.Error(ex, "Error while deleting local data for item");
            }
        }

        private DirectoryPath GetItemDataDownloadsDirectory()
        {
            // The target path comes entirely from ItemDownloadLocationProvider, using the two
            // values in the params.
            return ItemDownloadLocationProvider.GetItemDownloadDirectoryPath(this.mParams.VersionDownloadsDirectoryPath, this.mParams.ItemGuid);
        }
    }

    /// <summary>
    /// Immutable input for the delete action; both values are set only through the constructor.
    /// </summary>
    internal class DeleteStoredLocalDataForItemActionParams
    {
        public Guid ItemGuid { get; private set; }
        public DirectoryPath VersionDownloadsDirectoryPath { get; private set; }

        public DeleteStoredLocalDataForItemActionParams(Guid itemGuid, DirectoryPath versionDownloadDirectoryPath)
        {
            this.ItemGuid = itemGuid;
            this.VersionDownloadsDirectoryPath = versionDownloadDirectoryPath;
        }
    }
}
