/*
 * Loads collection groups and then item collections from the workspace data providers, and fills
 * the two injected containers with them. Groups are queried first, so each collection can be
 * linked to the group object whose ID matches its GroupID. If either query or the linking throws,
 * both containers are loaded with empty sequences and the error is logged. In every case a
 * loading-finished event carrying both containers is published, and the elapsed time is logged.
 */
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Connecter.DataAccess;
using sybelio.Diagnostics;

namespace Connecter.Model.Items.Collections
{
    internal class LoadCollectionsAction
    {
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly ItemCollectionsContainer mItemsCollectionsContainer;
        private readonly ItemCollectionGroupsContainer mItemsCollectionGroupsContainer;

        public LoadCollectionsAction(IWorkspaceServiceProvider workspaceServiceProvider,
            ItemCollectionsContainer itemsCollectionsContainer,
            ItemCollectionGroupsContainer itemsCollectionGroupsContainer)
        {
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mItemsCollectionsContainer = itemsCollectionsContainer;
            mItemsCollectionGroupsContainer = itemsCollectionGroupsContainer;
        }

        public async Task ExecuteAsync()
        {
            var loadTime = new Stopwatch();

            loadTime.Start();

            try
            {
                var groups = await GetGroupAsync().ConfigureAwait(false);
                var collections = await GetCollectionsAsync(groups).ConfigureAwait(false);

                // Neither container is touched until both queries have succeeded.
                mItemsCollectionsContainer.Load(collections);
                mItemsCollectionGroupsContainer.Load(groups);
            }
            catch (Exception exc)
            {
                // Any failure, including a duplicate group ID rejected by ToDictionary, leaves
                // both containers loaded with empty sequences instead of partial data.
                LoadEmptyEntities();

                Log.Error(exc, "Error while loading collections");
            }
            finally
            {
                // This runs in finally, so listeners receive the event after both success and
                // failure.
                PublishFinishedLoadingEvent();

                loadTime.Stop();
                LogTotalLoadTime(loadTime.Elapsed);
            }
        }

        private async Task<IEnumerable<ItemsCollectionGroup>> GetGroupAsync()
        {
            var entities = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(ctx =>
                                ctx.ItemsCollectionGroupsDataProvider().GetAll())
                            .ConfigureAwait(false);

            // ToArray fixes the group instances. Without it, the dictionary and the container
            // would each enumerate the query again and build separate objects, so groups attached
            // to collections would not be the ones held by the group container.
            return entities.Select(e => new ItemsCollectionGroup(e.ID, e.Name)).ToArray();
        }

        private async Task<IEnumerable<ItemsCollection>> GetCollectionsAsync(IEnumerable<ItemsCollectionGroup> groups)
        {
            var entities = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(ctx =>
                                        ctx.ItemsCollectionsDataProvider().GetAll())
                                           .ConfigureAwait(false);

            // Each group is keyed by its ID for lookup in CreateCollectionFromEntity.
            var groupsDictionary = groups.ToDictionary(g => g.ID);

            return entities.Select(e => CreateCollectionFromEntity(e, groupsDictionary)).ToArray();
        }


        private void LoadEmptyEntities()
        {
            mItemsCollectionsContainer.Load(Enumerable.Empty<ItemsCollection>());
            mItemsCollectionGroupsContainer.Load(Enumerable.Empty<ItemsCollectionGroup>());
        }

        private void LogTotalLoadTime(TimeSpan loadTime)
        {
            // The log call is queued on the thread pool and not awaited. EntitiesCount is read
            // when the task runs.
            Task.Run(() =>
            {
                Log.Info("[Workspace load] Collections total load time: {0}. Loaded collections: {1}",
                    loadTime,
                    mItemsCollectionsContainer.EntitiesCount);
            });
        }

        private void PublishFinishedLoadingEvent()
        {
            var @event = new ItemsCollectionsAndGroupsLoadingFinished(mItemsCollectionsContainer, mItemsCollectionGroupsContainer);

            // The returned task is not awaited.
            MessageBus.PublishEventAsync(@event);
        }


        private ItemsCollection CreateCollectionFromEntity(ItemCollectionEntity entity, IReadOnlyDictionary<long, ItemsCollectionGroup> groupsDictionary)
        {
            // The collection gets the ItemID of each of the entity's item links.
            var collection = new ItemsCollection(entity.ID, entity.Name, entity.ItemsItemCollections
                .Select(e => e.ItemID).ToArray());

            ItemsCollectionGroup group = null;
            // If GroupID is null, or is 7 with no group 7 loaded, the collection is returned
            // without a group.
            if (entity.GroupID != null)
            {
                if (groupsDictionary.TryGetValue(entity.GroupID.Value, out group))
                {
                    collection.LoadGroup(group);
                }
            }

            return collection;
        }
    }
}
