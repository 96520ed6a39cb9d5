/*
 * Removes a set of items from a set of collections under one exclusive transaction with the Commit
 * option. Inside it, the item IDs are captured into a field. A workspace command with SaveChanges
 * then strips those IDs from the stored collections. After that, each collection object removes
 * the same IDs through the transaction. Every listed item is removed from every listed collection,
 * not pairwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using Connecter.DataAccess;

namespace Connecter.Model.Items.Collections
{
    internal sealed class RemoveItemsFromCollectionsActions
    {
        public RemoveItemsFromCollectionsActions(ITransactionManager transactionManager,
            IWorkspaceServiceProvider workspaceServiceProvider,
            RemoveItemsFromCollectionsActionsParams prms)
        {
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mParams = prms;
        }

        public async Task ExecuteAsync()
        {
            await mTransactionManager.ExecuteExclusiveTransactionAsync(TransactionOptions.Commit, async tx =>
            {
                // Remove items from collections in workspace
                mItemIDs = mParams.Items.Select(i => i.ID).ToArray();
                // mItemIDs must be assigned before this await because the workspace lambda reads
                // it. The same array is reused for the model step that follows.
                await RemoveItemsFromCollectionsInWorkspaceAsync().ConfigureAwait(false);

                RemoveItemsFromCollections(tx);
            }).ConfigureAwait(false);
        }

        private Task RemoveItemsFromCollectionsInWorkspaceAsync() =>
            mWorkspaceServiceProvider.StartWorkspaceCommandAsync(
                WorkspaceCommandOptions.SaveChanges,
                (ctx) =>
                {
                    // Get all
                    var storedCollections = ctx.ItemsCollectionsDataProvider().GetByIDs(
                        mParams.Collections.Select(c => c.ID));

                    // Collections absent from the store are not returned and so are skipped. For
                    // example, 3 requested IDs with 2 stored rows change only those 2.
                    foreach (var drCollection in storedCollections)
                    {
                        drCollection.RemoveItemIDs(mItemIDs);
                    }
                });

        private void RemoveItemsFromCollections(ITransaction tx)
        {
            // Remove from each collection
            foreach (var collection in mParams.Collections)
            {
                collection.RemoveItemIDs(tx, mItemIDs);
            }
        }

        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly RemoveItemsFromCollectionsActionsParams mParams;

        /// <summary>
        /// Written on each ExecuteAsync run inside the transaction body and null before that.
        /// </summary>
        private IEnumerable<long> mItemIDs;
    }

    internal sealed class RemoveItemsFromCollectionsActionsParams
    {
        public IEnumerable<BaseItem> Items { get; private set; }
        public IEnumerable<ItemsCollection> Collections { get; private set; }

        public RemoveItemsFromCollectionsActionsParams(IEnumerable<ItemsCollection> collections,
            IEnumerable<BaseItem> items)
        {
            Collections = collections;
            Items = items;
        }
    }
}
