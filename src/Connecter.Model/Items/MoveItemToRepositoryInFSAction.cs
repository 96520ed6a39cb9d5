/*
 * Moves an item's file into a repository directory, updating the workspace and the item model
 * inside the given transaction before touching the disk. ExecuteCoreAsync validates, computes the
 * destination (a free name only under CopyButKeepBothFiles), then runs one of two branch methods.
 * Each branch asks the workspace provider to change the path, calls ChangeItemPath with the
 * returned attributes, and stores the new item in mNewFilePathItem. Then the physical file is
 * moved and ItemMovedInFS is published. On any exception, the missing-file flags for the old and
 * new paths are re-read from disk and the exception is rethrown.
 */
using System;
using System.Threading.Tasks;
using Connecter.Model;
using sybelio.IO;
using Connecter.Model.BusinessObjects;
using Connecter.IO;

namespace Connecter.Model.Items
{
    internal class MoveItemToRepositoryInFSAction : 
        ItemsActionBase<ItemResult>
    {
        public override string Permissions => ItemPermissions.DeleteItemInFS;

        private readonly IFileSystem mFileSystem;
        private readonly IItemsCache mItemsCache;
        private readonly IItemPathChangeService mItemPathChangeService;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly BaseItem mItem;
        private readonly DirectoryPath mRepositoryPath;
        private readonly MoveItemToRepositoryOptions mOptions;

        /// <summary>
        /// Set by whichever branch method ran and returned inside the ItemResult.
        /// </summary>
        private BaseItem mNewFilePathItem;



        public MoveItemToRepositoryInFSAction(
            IFileSystem fileSystem,
            IItemsCache itemsCache,
            ITransactionManager transactionManager,
            IPermissionsManager permissionsManager,
            IItemPathChangeService itemPathChangeService,
            IWorkspaceServiceProvider workspaceServiceProvider,
            MoveItemToRepositoryInFSActionParams prms)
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
            mOptions = prms.Options;
            mRepositoryPath = prms.RepositoryPath;
        }

        protected async override Task<ItemResult> ExecuteCoreAsync(ITransaction tx)
        {
	        // Assigned lazily by the ?? in the catch block, the first time it is needed.
	        Action<BaseItem> rollback = null;
	        
            // Throws before any workspace, cache or disk work when the item already sits at the
            // target path.
            PerformValidations();

            FilePath filePath = mItem.FilePath;
            // With item a.txt, CopyButKeepBothFiles, and a.txt already in the repository, this is
            // whatever free path GetNextAvailableFilePath returns; every other strategy keeps
            // repository/a.txt.
            FilePath newFilePath = GetNewFilePath();

	        try
	        {
		        // Every strategy except CopyButKeepBothFiles takes this branch, so the workspace
		        // call receives overwrite=true.
		        if (mOptions.FileExistsStrategy != FileExistsStrategy.CopyButKeepBothFiles)
		        {
			        await OverwriteIfExistsAsync(tx, newFilePath).ConfigureAwait(false);
		        }
		        else
		        {
			        await CopyButKeepBothFilesAsync(tx, newFilePath).ConfigureAwait(false);
		        }
		        // The disk move comes only after the workspace and model updates succeed; if it
		        // throws, the catch below resyncs the flags from disk.
		        MoveFileInFileSystem(filePath, newFilePath);

		        // Not awaited, so the method returns without waiting for the event to be
		        // published.
		        MessageBus.PublishEventAsync(new ItemMovedInFS(filePath, newFilePath));

	        }
	        catch (Exception)
	        {
		        // Re-read from disk because the failure may have happened before or after the file
		        // left its old path.
		        mItem.IsFileMissingInFS = !mFileSystem.FileExists(mItem.FilePath);
				// Applies the same disk check to the item the cache holds at the destination path.
				mItemsCache.OnItem(newFilePath, rollback ?? (rollback = newFullPathItem => newFullPathItem.IsFileMissingInFS = !mFileSystem.FileExists(newFullPathItem.FilePath)));
		        throw;
	        }


            return new ItemResult(mNewFilePathItem);
        }



        private void PerformValidations()
        {
            // Uses the plain target path, not the free-name variant, so a move into the item's own
            // directory is rejected under every strategy.
            FilePath newFilePath = mRepositoryPath.GetFilePath(mItem.FileName);
            if (mItem.FilePath == newFilePath)
            {
                throw new InvalidOperationException("Old path and new path are the same");
            }
        }

        private FilePath GetNewFilePath()
        {
            FilePath newFilePath = mRepositoryPath.GetFilePath(mItem.FileName);

            if (mOptions.FileExistsStrategy == FileExistsStrategy.CopyButKeepBothFiles)
            {
                // Only this strategy picks an unused name; otherwise the destination may already
                // hold a file.
                newFilePath = mFileSystem.GetNextAvailableFilePath(newFilePath);
            }
            return newFilePath;
        }



        private async Task CopyButKeepBothFilesAsync(ITransaction tx, FilePath newFilePath)
        {
            // Passes false for overwrite, matching the unused path picked in GetNewFilePath.
            var changedItemResult = (await mWorkspaceServiceProvider.ChangeItemPathInWorkspaceAsync(mItem.FilePath, newFilePath, false).ConfigureAwait(false));
            mNewFilePathItem = mItemPathChangeService.ChangeItemPath(tx, mItem, newFilePath, changedItemResult.UpdatedAttributes).NewPathItem;
        }

        private async Task OverwriteIfExistsAsync(ITransaction tx, FilePath newFilePath)
        {
            var changedItemResult = (await mWorkspaceServiceProvider.ChangeItemPathInWorkspaceAsync(mItem.FilePath, newFilePath, true).ConfigureAwait(false));

			// Before the moved item takes over the destination, the item already cached there is
			// uncatalogued, stripped of attributes and marked missing within tx, so its data does
			// not carry over to the replaced file.
			mItemsCache.OnItem(newFilePath, newFullPathItem =>
		    {
				newFullPathItem.Uncatalogue(tx);
				newFullPathItem.ClearAttributes(tx);
			    newFullPathItem.IsFileMissingInFS = true;
		    });
	       
			mNewFilePathItem = mItemPathChangeService.ChangeItemPath(tx, mItem, newFilePath, changedItemResult.UpdatedAttributes).NewPathItem;
        }

        private void MoveFileInFileSystem(FilePath filePath, FilePath newFilePath)
        {
            // Only OverwriteIfExists lets MoveFile replace an existing file at the target.
            bool overwrite = (mOptions.FileExistsStrategy == FileExistsStrategy.OverwriteIfExists);

            mFileSystem.MoveFile(filePath.FullPath, newFilePath.FullPath, overwrite);
        }
    }
}
