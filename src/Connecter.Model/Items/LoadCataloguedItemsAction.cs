/*
 * Loads every stored item into memory inside a committed concurrent transaction. A workspace query
 * reads item entities, attribute records and tag links. The attributes container is filled first,
 * then items are built from the entities and handed to the catalogued items container. Timing
 * covers the whole run and is logged in the background, and a failure is published on the message
 * bus before it is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using sybelio.Diagnostics;

namespace Connecter.Model.Items
{
    internal class LoadCataloguedItemsAction
    {
        private readonly IItemsFactory mItemsFactory;
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly IItemAttributesContainer mItemAttributesContainer;
        private readonly ICataloguedItemsContainer mCataloguedItemsContainer;
        /// <summary>
        /// Assigned only in CreateAndLoadItems. It stays empty when no entities were found or
        /// loading failed earlier, so the total-load log then reports zero items.
        /// </summary>
        private IEnumerable<IBaseItem> mLoadedItems = Enumerable.Empty<IBaseItem>();

        public LoadCataloguedItemsAction(IItemsFactory itemsFactory, ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider, IItemAttributesContainer itemAttributesContainer, ICataloguedItemsContainer cataloguedItemsContainer)
        {
            mItemsFactory = itemsFactory;
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mItemAttributesContainer = itemAttributesContainer;
            mCataloguedItemsContainer = cataloguedItemsContainer;
        }

        public async Task ExecuteAsync()
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();

            try
            {
                // Reads the store only; the commit keeps the loaded items and publishes their events.
                await mTransactionManager.ExecuteTransactionAsync(Connecter.Model.TransationType.Concurrent, TransactionOptions.Commit, async delegate(ITransaction tx)
                {
                    // The query lambda assigns these captured locals, and the empty defaults let
                    // later code run on empty sequences if any of them is left unset.
                    IEnumerable<ItemEntity> itemEntities = Enumerable.Empty<ItemEntity>();
                    IEnumerable<ItemAttribute> itemAttributes = Enumerable.Empty<ItemAttribute>();
                    IEnumerable<ItemTagLink> itamTagLinks = Enumerable.Empty<ItemTagLink>();

                    await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(ctx =>
                    {
                        itemEntities = ctx.ItemsProvider().GetAll(ItemLoadOptions.None);
                        itemAttributes = ctx.ItemAttributesProvider().GetAll();
                        itamTagLinks = ctx.ItemsProvider().GetItemTagLinks();

                    }).ConfigureAwait(false);

                    LogWorkspaceQueryTime(stopwatch.Elapsed);

                    // Attributes are loaded before items are created, so the HasAttributes check
                    // and UpdateItems below can apply them to the new items.
                    mItemAttributesContainer.LoadAttributes(itemAttributes);
                    CreateAndLoadItems(tx, itemEntities, itamTagLinks);
                }).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                MessageBus.PublishEvent(new CataloguedItemsLoadingFailed(ex));
                // A bare throw rethrows the same exception with its original stack trace after the
                // failure event has been published.
                throw;
            }
            finally
            {
                stopwatch.Stop();
                // This runs in finally, so the total time is logged for failed loads too.
                LogTotalLoadTime(stopwatch.Elapsed);
            }
        }

        private void CreateAndLoadItems(ITransaction tx, IEnumerable<ItemEntity> itemEntities, IEnumerable<ItemTagLink> itamTagLinks)
        {
            if (itemEntities.Any())
            {
                mLoadedItems = mItemsFactory.CreateItemsFromEntities(tx, itemEntities, itamTagLinks, true, true);

                if (mItemAttributesContainer.HasAttributes)
                {
                    mItemAttributesContainer.UpdateItems(mLoadedItems);
                }
            }

            // This runs even when there are no entities, and it loads the container with an empty
            // sequence.
            mCataloguedItemsContainer.LoadItems(tx, mLoadedItems);
        }

        private void LogWorkspaceQueryTime(TimeSpan loadTime)
        {
            Task.Run(() => Log.Info("[Workspace load] Assets query time: {0}", loadTime));
        }

        private void LogTotalLoadTime(TimeSpan loadTime)
        {
            // The counting runs on a pool thread so it does not hold up the caller. Previews and
            // tags are summed over all items; for example, two items with 2 and 3 previews log 5.
            Task.Run(() => Log.Info("[Workspace load] Assets total load time: {0}. Loaded assets: {1}. Loaded previews: {2}. Total Taggings {3}",
                loadTime, mLoadedItems.Count(), mLoadedItems.Aggregate(0, (current, a) => current + a.CustomPreviewsCount), mLoadedItems.Aggregate(0, (current, a) => current + a.TagsCount)));
        }
    }
}
