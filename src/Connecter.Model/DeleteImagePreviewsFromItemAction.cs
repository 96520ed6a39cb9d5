/*
 * Removes chosen custom image previews from one item, both on the in-memory item and in the
 * workspace database, inside one exclusive transaction. ExecuteAsync skips all work when no
 * previews are given. Otherwise it opens the transaction and removes the previews from the item.
 * It then deletes the matching preview records in a workspace command that saves its changes.
 * Finally it rebuilds the item's custom previews from the previews still stored in the database
 * and commits.
 */
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System;

namespace Connecter.Model
{
    internal class DeleteImagePreviewsFromItemAction : IItemsAction
    {
        private bool mIsExecuted;
        private readonly IItemsFactory mItemsFactory;
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly DeleteImagePreviewsFromItemActionPrams mParams;

        public string Permissions
        {
            get { return ItemPermissions.RemoveCustomPreviews; }
        }

        public Connecter.Model.TransationType TransationType
        {
            get { return Connecter.Model.TransationType.Exclusive; }
        }

        public IEnumerable<IBaseItem> TargetItems { get; private set; }

        public DeleteImagePreviewsFromItemAction(
            IItemsFactory itemsFactory,
            ITransactionManager transactionManager,
            IWorkspaceServiceProvider workspaceServiceProvider,
            DeleteImagePreviewsFromItemActionPrams prms)
        {
            mItemsFactory = itemsFactory;
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mParams = prms;
            // The action always targets exactly one item, the one in the parameters.
            TargetItems = new IBaseItem[] { mParams.Item };
        }

        public Task ExecuteAsync()
        {
            mIsExecuted = true;

            // With an empty preview list, no transaction is started and an already completed task
            // is returned.
            if (!mParams.Previews.Any())
            {
                return Task.FromResult(false);
            }

            return DeleteItemPreviewsAsync();
        }

        private async Task DeleteItemPreviewsAsync()
        {
            using (var transaction = await mTransactionManager.StartTransationAsync(Connecter.Model.TransationType.Exclusive).ConfigureAwait(false))
            {
                // Only preview IDs go to the database step, which matches stored previews by ID.
                var previewIDs = mParams.Previews.Select(p => p.ID).ToHashSet();

                mParams.Item.RemoveCustomPreviews(transaction, mParams.Previews);

                var dbItem = await DeletePreviewsFromWorkspaceAsync(previewIDs).ConfigureAwait(false);

                // The item's previews are resynchronized from the stored item, so the database
                // state is what the item ends up with.
                mParams.Item.SynchronizeCustomPreviews(transaction, mItemsFactory.CreatePreviews(dbItem.Previews));

                // Commit is reached only if every step above succeeded. An exception leaves the
                // transaction disposed without a commit.
                transaction.Commit();
            }
        }

        private Task<ItemEntity> DeletePreviewsFromWorkspaceAsync(HashSet<long> previewIDs)
        {
            return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, cmdCtx =>
            {
                var itemsMgr = cmdCtx.GetDataProvider<IItemsDataProvider>();

                // The item is reloaded by its ID with ItemLoadOptions.None. If it is not found, an
                // InvalidOperationException is thrown, which stops the action before the commit.
                var dbItem = itemsMgr.FindByID(mParams.Item.ID, ItemLoadOptions.None);

                if (dbItem == null)
                {
                    throw new InvalidOperationException($"Cannot find item with id {mParams.Item.ID}");
                }

                var deletedPreviews = dbItem.RemovePreviewWithIDs(previewIDs);

                // Records are deleted only when RemovePreviewWithIDs reports at least one removed
                // preview, so IDs that match nothing cause no delete call.
                if (deletedPreviews.Any())
                {
                    cmdCtx.GetDataProvider<IItemPreviewsDataProvider>().Delete(deletedPreviews);
                }

                return dbItem;
            });
        }
    }
}
