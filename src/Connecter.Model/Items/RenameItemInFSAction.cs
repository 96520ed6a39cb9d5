/*
 * Renames an item's file within its own directory, then updates the workspace and the item model
 * inside the given transaction. ExecuteCoreAsync validates first, renames on disk, then awaits the
 * workspace path change and hands its updated attributes to ChangeItemPath. Whether this succeeds
 * or fails, the finally block re-reads the disk so the missing-file flags of the old-path item and
 * the cached new-path item match the actual files. Unlike the move action, it returns no result
 * and publishes no event.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Connecter.Model;
using sybelio.IO;
using Connecter.Model.BusinessObjects;
using Connecter.IO;

namespace Connecter.Model.Items
{
    internal class RenameItemInFSAction : ItemsActionBase
    {
        public override string Permissions => ItemPermissions.RenameItemInFS;

        private readonly IFileSystem mFileSystem;
        private readonly IItemsCache mItemsCache;
        private readonly IItemPathChangeService mItemPathChangeService;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

        private readonly BaseItem mItem;
        private readonly FileName mNewFileName;

        public RenameItemInFSAction(
            IFileSystem fileSystem,
            IItemsCache itemsCache,
            ITransactionManager transactionManager,
            IPermissionsManager permissionsManager,
            IItemPathChangeService itemPathChangeService,
            IWorkspaceServiceProvider workspaceServiceProvider,
            RenameItemInFSActionParams prms)
            : base(
                transactionManager,
                permissionsManager,
                prms.Item)
        {
            mItem = prms.Item;
            mItemsCache = itemsCache;
            mFileSystem = fileSystem;
            mItemPathChangeService = itemPathChangeService;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mNewFileName = prms.NewFileName;
        }

        protected async override Task ExecuteCoreAsync(ITransaction tx)
        {
	        Action<BaseItem> rollback = null;

            PerformValidations();
            
            FilePath newFilePath = GetNewFilePath();

	        try
	        {
		        // The disk rename comes before the workspace update. If a later step throws, the
		        // file stays renamed, and the finally block reflects this in the flags.
		        RenameFileInFS();

		        Task<ChangeItemPathInWorkspaceResult> changeItemPathInWorkspaceTask = RenameItemInWorkspaceAsync(newFilePath);
		        ChangeItemPathInWorkspaceResult result = await changeItemPathInWorkspaceTask.ConfigureAwait(false);


		        // The returned value is not used; only the side effects matter here.
		        mItemPathChangeService.ChangeItemPath(tx, mItem, newFilePath, result.UpdatedAttributes);

			}
	        finally
	        {
		        // Also runs on success. The old path then no longer exists, so this marks the old
		        // item missing.
		        mItem.IsFileMissingInFS = !mFileSystem.FileExists(mItem.FilePath);
		        mItemsCache.OnItem(newFilePath, rollback ?? (rollback = newFullPathItem => newFullPathItem.IsFileMissingInFS = !mFileSystem.FileExists(newFullPathItem.FilePath)));
	        }

        }



        #region Operations

        private void PerformValidations()
        {
            // Compared as raw strings with case-sensitive comparison, so a case-only change such
            // as a.txt to A.txt passes this check.
            if (string.Equals(mItem.FileName.Value, mNewFileName.Value))
            {
                throw new ArgumentException("This file already has this name");
            }

            if (mItem.FileName != mNewFileName)
            {
                // The flag is refreshed as a side effect, so the item reflects the disk even when
                // validation then throws.
                mItem.IsFileMissingInFS = !mFileSystem.FileExists(mItem.FilePath);
                if (mItem.IsFileMissingInFS)
                {
                    throw new IOException(String.Format("Cannot rename file {0}, it's missing", mItem.FilePath));
                }

                // The target is in the item's own directory. An existing file there blocks the
                // rename, because this action has no overwrite option.
                FilePath newFilePath = mItem.DirectoryPath.GetFilePath(mNewFileName);
                if (mFileSystem.FileExists(newFilePath))
                {
                    throw new IOException(String.Format("File {0} already exists", mNewFileName));
                }
            }
        }


        private void RenameFileInFS()
        {
            // RenameFile receives the full old path but only the bare new name.
            mFileSystem.RenameFile(mItem.FilePath.FullPath, mNewFileName.Value);
        }

        private FilePath GetNewFilePath()
        {
            return mItem.FilePath.ChangeFileName(mNewFileName);
        }

        private Task<ChangeItemPathInWorkspaceResult> RenameItemInWorkspaceAsync(FilePath newFilePath)
        {
            // Passes false for overwrite, consistent with validation having rejected an existing
            // target.
            return mWorkspaceServiceProvider.ChangeItemPathInWorkspaceAsync(mItem.FilePath, newFilePath, false);
        }
        #endregion
    }
}
