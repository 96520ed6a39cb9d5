/*
 * Moves an item to a new file path. A request for the path the item already has is rejected.
 * Otherwise the workspace changes the path, and the domain item is updated through
 * IItemPathChangeService using the attributes the workspace returned. The finally block refreshes
 * the missing-file flag on the item and on any cached item at the new path, whether or not the
 * change succeeded.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Connecter.DataAccess;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using sybelio.IO;

namespace Connecter.Model.Items
{
    internal class RelocateItemAction : ItemsActionBase
    {
        private readonly IFileSystem mFileSystem;
        private readonly IItemsCache mItemsCache;
        private readonly IItemPathChangeService mItemPathChangeService;
		private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly BaseItem mItem;
        private readonly FilePath mNewFilePath;

        public override string Permissions
        {
            get
            {
                return ItemPermissions.RelocateItem;
            }
        }

		public RelocateItemAction(
			IFileSystem fileSystem,
		    IItemsCache itemsCache, 
			ITransactionManager transactionManager, 
			IPermissionsManager permissionsManager,
		    IItemPathChangeService itemPathChangeService,
		    IWorkspaceServiceProvider workspaceServiceProvider,
		    RelocateItemActionParams prms)
			: base(transactionManager, permissionsManager, prms.Item)
		{
		    mItem = prms.Item;
		    mItemsCache = itemsCache;
			mFileSystem = fileSystem;
		    mItemPathChangeService = itemPathChangeService;
		    mWorkspaceServiceProvider = workspaceServiceProvider;
			mNewFilePath = prms.NewFilePath;
		}

        protected override async Task ExecuteCoreAsync(ITransaction tx)
        {
            PerformValidations();
            try
            {
                // The workspace path change runs first, and its UpdatedAttributes feed the
                // domain-side change on the next line.
                var result = await mWorkspaceServiceProvider.ChangeItemPathInWorkspaceAsync(mItem.FilePath, mNewFilePath, false).ConfigureAwait(false);
                mItemPathChangeService.ChangeItemPath(tx, mItem, mNewFilePath, result.UpdatedAttributes);
            }
            finally
            {
                mItem.IsFileMissingInFS = !mFileSystem.FileExists(mItem.FilePath);
                // OnItem on the cache looks up the item stored at the new path, which can differ
                // from mItem, and sets its flag from the file system.
                mItemsCache.OnItem(mNewFilePath, newFullPathItem => newFullPathItem.IsFileMissingInFS = !mFileSystem.FileExists(newFullPathItem.FilePath));
            }
        }

        private void PerformValidations()
        {
            // Equal paths throw before any workspace or domain work is done.
            if (mItem.FilePath == mNewFilePath)
            {
                throw new InvalidOperationException("THe item already has this path");
            }
        }
	}
}
