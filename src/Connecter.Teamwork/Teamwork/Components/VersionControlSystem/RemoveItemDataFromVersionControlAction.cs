/*
 * Deletes everything held for one item Guid in three awaited steps. It first removes the item's
 * versions in a workspace command that saves its changes. It then deletes the item's stored
 * content, where any failure is logged and swallowed. Last, it deletes the local downloaded data,
 * but only when a downloads folder was given.
 */
using Connecter.DataAccess;
using Connecter.Model;
using System;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class RemoveItemDataFromVersionControlAction
    {
        private readonly sybelio.IO.IFileSystem mFileSystem;
        private readonly IStorageProvider mStorageProvider;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly RemoveItemDataFromVersionControlActionParams mParams;

        public RemoveItemDataFromVersionControlAction(sybelio.IO.IFileSystem fileSystem,
            IStorageProvider storageProvider,
            IWorkspaceServiceProvider workspaceServiceProvider,
            RemoveItemDataFromVersionControlActionParams prms)
        {
            this.mFileSystem = fileSystem;
            this.mStorageProvider = storageProvider;
            this.mWorkspaceServiceProvider = workspaceServiceProvider;
            this.mParams = prms;
        }

        /// <summary>
        /// A failure in the workspace step stops the sequence, but a storage failure does not, so
        /// local data is still deleted after it.
        /// </summary>
        public async Task ExecuteAsync()
        {
            await DeleteFromWorkspaceAsync().ConfigureAwait(false);
            await TryDeleteStoredContentAsync().ConfigureAwait(false);
            await DeleteLocalDataForItemAsync().ConfigureAwait(false);
        }

        private Task DeleteFromWorkspaceAsync()
        {
            // SaveChanges makes the command persist the version deletions made inside the
            // callback.
            return this.mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, ctx =>
            {
                ctx.ItemVersionProvider().DeleteVersionsForItem(this.mParams.ItemGuid);
            });
        }

        private async Task TryDeleteStoredContentAsync()
        {
            try
            {
                await this.mStorageProvider.DeleteAllStoredContentForItemAsync(this.mParams.ItemGuid).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Only logged, so the caller sees success even though the stored content may
                // remain.
                sybelio.Diagnostics.Log.Error(ex, "Error while deleting the stored content for item");
            }
        }

        private async Task DeleteLocalDataForItemAsync()
        {
            // A null or empty path skips local deletion entirely, so no file system call is made.
            if (this.mParams.VersionDownloadsDirectoryPath.IsNotNullOrEmpty())
            {
                var deleteStoredLocalDataForItemAction = new DeleteStoredLocalDataForItemAction(this.mFileSystem,
                new DeleteStoredLocalDataForItemActionParams(this.mParams.ItemGuid, this.mParams.VersionDownloadsDirectoryPath));

                await deleteStoredLocalDataForItemAction.ExecuteAsync().ConfigureAwait(false);
            }
        }
    }
}
