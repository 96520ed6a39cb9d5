/*
 * Deletes an item collection from the workspace store, then detaches it from its group and from
 * the in-memory container, all inside one concurrent committing transaction. The store delete is
 * awaited first, and the group and container removals run only after it completes, so an exception
 * from the workspace command stops them.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model;

namespace Connecter.Model.Items.Collections
{
    class DeleteItemCollectionAction
    {
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly ItemCollectionsContainer mItemsCollectionsContainer;
        private readonly DeleteItemCollectionActionParams mParams;

        /// <summary>
        /// Shorthand for the collection named in the parameters, read by each step.
        /// </summary>
        private ItemsCollection ItemsCollection { get { return mParams.ItemsCollection; } }

        public DeleteItemCollectionAction(
            ITransactionManager transactionManager,
            IWorkspaceServiceProvider workspaceServiceProvider,
            ItemCollectionsContainer itemsCollectionsContainer,
            DeleteItemCollectionActionParams prms)
        {
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mItemsCollectionsContainer = itemsCollectionsContainer;
            mParams = prms;
        }

        public async Task ExecuteAsync()
        {
            await mTransactionManager
                .ExecuteConcurrentTransactionAsync(
                    TransactionOptions.Commit,
                    async tx =>
                    {
                        await DeleteCollectionFromWorkspaceAsync()
                            .ConfigureAwait(false);

                        // Only a collection that is in a group needs the group updated; the cast
                        // throws InvalidCastException if Group is not an ItemsCollectionGroup.
                        if (ItemsCollection.IsInGroup())
                        {
                            ((ItemsCollectionGroup)ItemsCollection.Group).RemoveCollection(
                                tx,
                                ItemsCollection);
                        }
                        // Removal from the container happens whether or not the collection was
                        // grouped or found in the store.
                        mItemsCollectionsContainer.Remove(ItemsCollection);
                    })
                .ConfigureAwait(false);
        }
        private Task DeleteCollectionFromWorkspaceAsync()
        {
            return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(
                WorkspaceCommandOptions.SaveChanges,
                ctx =>
                {
                    var item = ctx.ItemsCollectionsDataProvider()
                        .GetByID(ItemsCollection.ID);
                    // A collection already missing from the store is skipped, so the workspace
                    // step does not fail for it.
                    if (item != null)
                    {
                        ctx.ItemsCollectionsDataProvider().Delete(item);
                    }
                });
        }
    }

    class DeleteItemCollectionActionParams
    {
        public ItemsCollection ItemsCollection { get; private set; }

        public DeleteItemCollectionActionParams(ItemsCollection itemsCollection)
        {
            ItemsCollection = itemsCollection;
        }
    }
}
