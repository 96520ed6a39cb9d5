/*
 * Adds a set of items to an item collection, both in the workspace store and in the in-memory
 * collection, inside one exclusive committing transaction. ExecuteAsync runs three steps in order.
 * First, items not yet catalogued get workspace entities created or fetched, and are catalogued
 * from them by matching file paths. Next, the stored collection gains the item IDs. Last, the
 * in-memory collection gains them through the transaction. The parameters object supplies both the
 * collection and the items, and each step reads them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model;

namespace Connecter.Model.Items.Collections
{
    class AddItemsToCollectionAction
    {
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly AddItemsToCollectionActionParams mParams;

        public AddItemsToCollectionAction(
            ITransactionManager transactionManager,
            IWorkspaceServiceProvider workspaceServiceProvider,
            AddItemsToCollectionActionParams prms)
        {
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mParams = prms;
        }

        public async Task ExecuteAsync()
        {
            await mTransactionManager
                .ExecuteExclusiveTransactionAsync(
                    TransactionOptions.Commit,
                    async tx =>
                    {
                        // Cataloguing runs first so that any item lacking a catalogue entry has
                        // been catalogued from its workspace entity before the later steps read
                        // item IDs.
                        await CatalogueItemsIfNecessaryAsync(tx)
                            .ConfigureAwait(false);

                        await AddItemsToCollectionInWorkspaceAsync()
                            .ConfigureAwait(false);

                        mParams.Collection
                            .AddItems(
                                tx,
                                mParams.Items
                                    .Select(i => i.ID));
                    })
                .ConfigureAwait(false);
        }
        private async Task CatalogueItemsIfNecessaryAsync(ITransaction tx)
        {
            // Skips the workspace command entirely when every item is already catalogued.
            if (mParams.Items.Any(i => !i.IsCatalogued))
            {
                // Materialised once so the entity-creating lambda and CatalogueItems work over the
                // same array of items.
                var itemsToCatalogue = mParams.Items.Where(i => !i.IsCatalogued).ToArray();
                var items = await mWorkspaceServiceProvider
                    .StartWorkspaceCommandAsync(
                        WorkspaceCommandOptions.SaveChanges,
                        ctx => itemsToCatalogue
                            .Select(i => ctx.GetOrCreateEntityFor(i))
                            .ToArray())
                    .ConfigureAwait(false);

                CatalogueItems(tx, itemsToCatalogue, items);
            }
        }
        private void CatalogueItems(
            ITransaction tx,
            IEnumerable<BaseItem> itemsToCatalogue,
            IEnumerable<ItemEntity> itemEntities)
        {
            // Entities are keyed by file path to pair them back with their items; ToDictionary
            // throws if two entities report the same path.
            var dicItemEntities = itemEntities.ToDictionary(e => e.GetFilePath());

            foreach (var item in itemsToCatalogue)
            {
                ItemEntity itemEntity = null;
                // An item whose path matches no entity is left uncatalogued without raising an
                // error.
                if (dicItemEntities.TryGetValue(item.FilePath, out itemEntity))
                {
                    item.Catalogue(
                        tx,
                        itemEntity.ID,
                        itemEntity.Guid.ToGuid(),
                        itemEntity.Description,
                        itemEntity.Rating);
                }
            }
        }

        private Task AddItemsToCollectionInWorkspaceAsync()
        {
            return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(
                WorkspaceCommandOptions.SaveChanges,
                ctx =>
                {
                    var collection = ctx.ItemsCollectionsDataProvider().GetByID(mParams.Collection.ID);
                    // If no stored collection has this ID nothing is written here, yet
                    // ExecuteAsync still adds the items to the in-memory collection afterwards.
                    if (collection != null)
                    {
                        collection.AddItemsIfNotAlreadyAdded(mParams.Items.Select(i => i.ID));
                    }
                });
        }
    }

    class AddItemsToCollectionActionParams
    {
        public ItemsCollection Collection { get; private set; }
        public IEnumerable<BaseItem> Items { get; private set; }

        public AddItemsToCollectionActionParams(
            ItemsCollection collection,
            IEnumerable<BaseItem> items)
        {
            Collection = collection;
            Items = items;
        }
    }
}
