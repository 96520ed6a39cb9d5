/*
 * Deletes an item's file from disk, optionally sending it to the recycle bin. It then removes the
 * item from the workspace, uncatalogues it, clears its attributes and adds an ItemDeletedFromFS
 * domain event to the transaction. A file that is already missing is not an error, but a delete
 * that reports failure throws IOException and skips the cleanup. The finally block sets
 * IsFileMissingInFS from disk in every case.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using sybelio.IO;

namespace Connecter.Model.Items
{
    using BusinessObjects;
    using DataAccess;

    internal class DeleteItemFromFSAction : ItemsActionBase
    {
        public override string Permissions 
        {
            get { return ItemPermissions.DeleteItemInFS; } 
        }

        private readonly IFileSystem mFileSystem;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly BaseItem mItem;
        private readonly bool mMoveToRecycleBin;

        public DeleteItemFromFSAction(IFileSystem fileSystem, ITransactionManager transactionManager, IPermissionsManager permissionsManager,
                                      IWorkspaceServiceProvider workspaceServiceProvider, DeleteItemFromFSActionParams prms)
                        : base(transactionManager, permissionsManager, prms.Item)
        {
            mFileSystem = fileSystem;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mItem = prms.Item;
            mMoveToRecycleBin = prms.MoveToRecycleBin;
        }

        protected override async Task ExecuteCoreAsync(ITransaction tx)
        {
            try
            {
                // If the file is already gone, deletion is skipped and the workspace cleanup still
                // runs.
                if (mFileSystem.FileExists(mItem.FilePath))
                {
                    bool deleteSuccess = mFileSystem.DeleteFile(mItem.FilePath, mMoveToRecycleBin);
                    if (!deleteSuccess)
                        throw new IOException("Deleting file failed");
                }
                mItem.IsFileMissingInFS = true;

                await mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, cmdCtx =>
                {
                    cmdCtx.DeleteItemFromWorkspace(mItem);
                }).ConfigureAwait(false);

                mItem.Uncatalogue(tx);
                mItem.ClearAttributes(tx);
                tx.AddDomainEvent(new ItemDeletedFromFS(mItem.FilePath));
            }
            finally
            {
                // If DeleteFile returned false, the file is still present, so the flag is set back
                // to false.
                mItem.IsFileMissingInFS = !mFileSystem.FileExists(mItem.FilePath);
            }
        }
    }
}
