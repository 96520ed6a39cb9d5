/*
 * Removes every item whose file no longer exists on disk. A saving workspace command finds those
 * items by path and deletes their stored entities. The action then uncatalogues the matching
 * in-memory items and clears their attributes inside the caller's transaction. The missing IDs are
 * kept in a field between the two steps, so the workspace step must run first.
 */
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using sybelio.IO;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    internal class DeleteAllMissingItemsAction : ItemsActionBase
    {
        private readonly IFileSystem mFileSystem;
        private readonly ICataloguedItemsContainer mCataloguedItemsContainer;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        /// <summary>
        /// Filled by DeleteItemsInWorkspace and empty until then. ExecuteCoreAsync reads it only
        /// after that step has been awaited.
        /// </summary>
        private IEnumerable<long> mMissingItemIDs;

        public override string Permissions
        {
            get { return ItemPermissions.UncatalogueItems; }
        }

        public DeleteAllMissingItemsAction(IFileSystem fileSystem, ITransactionManager transactionManager, IPermissionsManager permissionsManager, ICataloguedItemsContainer cataloguedItemsContainer, IWorkspaceServiceProvider workspaceServiceProvider)
            : base(transactionManager, permissionsManager, Enumerable.Empty<IBaseItem>())
        {
            mFileSystem = fileSystem;
            mCataloguedItemsContainer = cataloguedItemsContainer;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mMissingItemIDs = Enumerable.Empty<long>();
        }

        protected override async Task ExecuteCoreAsync(ITransaction tx)
        {
            await DeleteItemsInWorkspaceAsync().ConfigureAwait(false);
            if (mMissingItemIDs.IsEmpty()) return;

            // A hash set keeps each membership check in the filter below constant-time. For
            // example, with missing IDs 2 and 7, only catalogued items 2 and 7 are uncatalogued
            // and cleared.
            var itemIDsHashSet = mMissingItemIDs.ToHashSet();
            var foundCatalogueItems = mCataloguedItemsContainer.EnumerateItems().Where(i => itemIDsHashSet.Contains(i.ID)).ToArray();

            foreach (BaseItem item in foundCatalogueItems)
            {
                item.Uncatalogue(tx);
                item.ClearAttributes(tx);
            }
        }

        private Task DeleteItemsInWorkspaceAsync()
        {
            return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, cmdCtx =>
            {
                DeleteItemsInWorkspace(cmdCtx);
            });
        }

        private void DeleteItemsInWorkspace(IWorkspaceCommandContext cmdCtx)
        {
            var itemsProvider = cmdCtx.GetDataProvider<IItemsDataProvider>();
            var itemInfos = itemsProvider.GetAllItemsInfos();
            // ToArray fixes the result, so FileExists runs once per item and not again on each
            // later enumeration of the field.
            mMissingItemIDs = itemInfos.Where(i => !mFileSystem.FileExists(i.FullPath)).Select(i => i.ID).ToArray();

            if (mMissingItemIDs.IsEmpty()) return;

            var itemsToDelete = itemsProvider.FindItemsByIDs(mMissingItemIDs, ItemLoadOptions.None);
            foreach (var entity in itemsToDelete)
            {
                cmdCtx.DeleteItemEntityFromWorkspace(entity);
            }
        }
    }
}
