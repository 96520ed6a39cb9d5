/*
 * Filters items by the collections they belong to and offers one dynamic entry for each collection
 * that holds tracked items. OnItemsAddedOnBackground, OnItemsRemovedOnBackground and the
 * membership event handlers register item-collection pairs in a ByCollectionsFilterState. They
 * also add up signed counts in a ByCollectionsFilterChange, and
 * OnProcessingItemsOnBackgroundFinished turns those counts into new, updated or removed entries.
 * UpdateOnMainThread then publishes the state's entry dictionary and the counts. Activating
 * entries fills the active collection set, which CreateFilter snapshots into its predicate. The
 * active set and the entry dictionary are immutable and are replaced on every change, so snapshots
 * already handed out stay fixed.
 */
namespace Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Collections.Immutable;
    using System.Linq;

    using Connecter.Model.Items;
    using Connecter.Model.BusinessObjects;
    using Connecter.Services;

    internal class ByCollectionsFilter : AdditionalItemsFilterBase<ByCollectionsFilterEntry, ByCollectionsFilterChange>, IDynamicItemsFilterPlugin
    {
        /// <summary>
        /// Passed to the base constructor as this filter's identifier.
        /// </summary>
        public const string FilterID = "f623d3ac-67dd-46d3-a043-de3a8b7fd968";

        private readonly IItemCollectionsContainer mItemsCollectionsContainer = null;
        /// <summary>
        /// Collections of the currently active entries; an empty set means no collection restricts
        /// the filter. It is reassigned rather than mutated, so the set captured by CreateFilter
        /// does not change afterwards.
        /// </summary>
        private ImmutableHashSet<IItemsCollection> mCollectionsHashset = ImmutableHashSet<IItemsCollection>.Empty;
        /// <summary>
        /// Published copy of the session state's entry dictionary, one entry per collection with at
        /// least one tracked item. It is replaced in UpdateOnMainThread and cleared on detach.
        /// </summary>
        private IReadOnlyDictionary<IItemsCollection, ByCollectionsFilterEntry> mEntityDictionary = ImmutableDictionary<IItemsCollection, ByCollectionsFilterEntry>.Empty;

        public override string IconResourceName { get { return "ItemCollectionsIconGeometry"; } }

        protected override string ItemPropertyName
        {
            get
            {
                return string.Empty;
            }
        }

        public override string DynamicEntriesDisplayName { get { return "COLLECTIONS"; } }
        public override IEnumerable<IDynamicFilterPluginEntry> DynamicEntries { get { return mEntityDictionary.Values; } }

        public ByCollectionsFilter(ItemsFiltersPluginGroupBase group, Services.IDispatcherService dispatcher, IItemCollectionsContainer itemsCollectionsContainer)
            : base(group, dispatcher, ByCollectionsFilter.FilterID, "Collections", "Filter assets in collections", false)
        {
            mItemsCollectionsContainer = itemsCollectionsContainer;
            OrderingPriority = 63.0;

            // Membership events feed the same background counting path as item additions and
            // removals; the rename event only refreshes entry names.
            MessageBus.RegisterEventHandler<ItemsCollectionRenamed>(OnItemsCollectionRenamedEventHandler);
            MessageBus.RegisterEventHandler<ItemsAddedToCollection>(OnItemsAddedToCollectionEventHandler);
            MessageBus.RegisterEventHandler<ItemsRemovedFromCollection>(OnItemsRemovedFromCollectionEventHandler);
        }

        public override ItemsFilter CreateFilter()
        {
            if (IsInverted)
                return base.CreateFilter(); // no need to actually calculate the set in this case

            // Local copy of the current immutable set, so entries activated or deactivated after
            // this call do not alter the returned filter.
            ImmutableHashSet<IItemsCollection> collectionHashset = mCollectionsHashset;
            return new ItemsFilter(this, IsInverted,
                (item, filter) =>
                {
                    // The item must belong to at least one collection. With no active collection
                    // that is enough; otherwise one of its collections must be in the snapshot.
                    // For example, with {A} active, an item in {B, C} fails and one in {A, B}
                    // passes.
                    return TargetsItemCore(item) && (collectionHashset.IsEmpty() || (mItemsCollectionsContainer.FindCollectionsForItem(item).Any(i => collectionHashset.Contains(i))));
                },
                (item, filter) =>
                {
                    // The second delegate only checks membership in any collection and ignores the
                    // active set.
                    return TargetsItemCore(item);
                }
            );
        }

        /// <summary>
        /// Adds each entry's collection to the active set, skipping collections already present,
        /// and raises one Add notification listing only the entries actually added. It does not set
        /// IsActive; ByCollectionsFilterEntry.Activate does that before calling here.
        /// </summary>
        internal void ActivateEntries(IEnumerable<ByCollectionsFilterEntry> entries)
        {
            List<ByCollectionsFilterEntry> newEntries = new List<ByCollectionsFilterEntry>();
            foreach (ByCollectionsFilterEntry entry in entries)
            {
                if (!mCollectionsHashset.Contains(entry.Collection))
                {
                    mCollectionsHashset = mCollectionsHashset.Add(entry.Collection);
                    newEntries.Add(entry);
                }
            }
            if (newEntries.Any())
                RaiseActiveEntriesChanged(System.Collections.Specialized.NotifyCollectionChangedAction.Add, newEntries);
        }

        /// <summary>
        /// Mirror of ActivateEntries that also clears IsActive on each removed entry. Entries whose
        /// collection is not active are ignored, and no notification is raised when nothing was
        /// removed.
        /// </summary>
        internal void DeactivateEntries(IEnumerable<ByCollectionsFilterEntry> entries)
        {
            List<ByCollectionsFilterEntry> removedEntries = new List<ByCollectionsFilterEntry>();
            foreach (ByCollectionsFilterEntry entry in entries)
            {
                if (mCollectionsHashset.Contains(entry.Collection))
                {
                    mCollectionsHashset = mCollectionsHashset.Remove(entry.Collection);
                    removedEntries.Add(entry);
                    entry.IsActive = false;
                }
            }

            if (removedEntries.Any())
                RaiseActiveEntriesChanged(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, removedEntries);
        }

        /// <summary>
        /// An item is targeted when it belongs to at least one collection, whichever entries are
        /// active.
        /// </summary>
        protected override bool TargetsItemCore(IBaseItem item)
        {
            return mItemsCollectionsContainer.HasCollectionsForItem(item);
        }

        protected override void OnDetachFromContainer()
        {
            base.OnDetachFromContainer();
            // Clears state only when a tracker is still set after the base detach. All entries are
            // reported removed in a single notification, while the active set is emptied without
            // one.
            if (mContainerTracker != null)
            {
                mCollectionsHashset = ImmutableHashSet<IItemsCollection>.Empty;
                if (mEntityDictionary.Any())
                {
                    List<ByCollectionsFilterEntry> deactivateditems = mEntityDictionary.Values.ToList();
                    mEntityDictionary = ImmutableDictionary<IItemsCollection, ByCollectionsFilterEntry>.Empty;
                    RaiseEntriesChanged(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, deactivateditems);
                }
            }
        }

        /// <summary>
        /// Each session gets a fresh state holding the item-to-collection registrations and the
        /// entry dictionary.
        /// </summary>
        protected override object CreateSessionState()
        {
            return new ByCollectionsFilterState();
        }

        protected override ByCollectionsFilterChange CreateChangeData()
        {
            return new ByCollectionsFilterChange(IsInverted);
        }

        /// <summary>
        /// Skips the main-thread update when the pass changed neither the base item delta nor any
        /// collection count.
        /// </summary>
        protected override bool ShouldCancelUpdateOnMainThread(ItemsContainerTrackerContext<ByCollectionsFilterChange> ctx)
        {
            return ctx.Result.ItemsDelta == 0 && ctx.Result.Changes.Count == 0;
        }

        /// <summary>
        /// Counts the item once for each collection it belongs to. RegisterForItem returns false
        /// for a pair already registered, so repeating the addition of the same item does not raise
        /// the delta.
        /// </summary>
        protected override void OnItemsAddedOnBackground(ItemsContainerTrackerContext<ByCollectionsFilterChange> ctx, IBaseItem item)
        {
            ByCollectionsFilterState filterState = (ByCollectionsFilterState)ctx.State;

            foreach (IItemsCollection collection in mItemsCollectionsContainer.FindCollectionsForItem(item))
            {
                if (filterState.RegisterForItem(item.ID, collection))
                {
                    ctx.Result.IncrementCountDelta(collection, 1);
                }
            }
        }

        protected override void OnItemsRemovedOnBackground(ItemsContainerTrackerContext<ByCollectionsFilterChange> ctx, IBaseItem item)
        {
            ByCollectionsFilterState filterState = (ByCollectionsFilterState)ctx.State;

            foreach (IItemsCollection collection in mItemsCollectionsContainer.FindCollectionsForItem(item))
            {
                // Decrements only for collections the item was registered for.
                if (filterState.UnregisterForItem(item.ID, collection))
                {
                    ctx.Result.DecrementCountDelta(collection, 1);
                }
            }
        }

        protected override void OnProcessingItemsOnBackgroundFinished(ItemsContainerTrackerContext<ByCollectionsFilterChange> ctx)
        {
            ByCollectionsFilterChange changes = ctx.Result;
            ByCollectionsFilterState filterState = (ByCollectionsFilterState)ctx.State;

            // Turns each collection's delta into entry changes. Existing entries absorb the delta,
            // and unknown collections get a new inactive entry only for a positive delta; a zero
            // or negative delta for an unknown collection is dropped. For example, an entry at 3
            // with delta +2 goes to EntriesToUpdate at 5, while with delta -3 it reaches 0 and is
            // removed.
            foreach (ItemCollectionChangeData dataPair in changes.Changes.Values)
            {
                ByCollectionsFilterEntry entry = null;
                if (filterState.EntityDictionary.TryGetValue(dataPair.Collection, out entry))
                {
                    // The setter clamps at zero, so a delta larger than the count, say 2 with -5,
                    // still yields 0 and removal.
                    entry.BackgroundItemsCount += dataPair.ItemsCountDelta;

                    // A collection whose count reaches zero loses its entry and is dropped from
                    // the active set on the main thread, so an active entry never outlives its last item.
                    if (entry.BackgroundItemsCount == 0)
                    {
                        filterState.RemoveEntry(entry);
                        changes.RemovedEntries.Add(entry);
                    }
                    else
                    {
                        // Only the background count changes here; the notifying ItemsCount is
                        // copied on the main thread.
                        changes.EntriesToUpdate.Add(entry);
                    }
                }
                else if (dataPair.ItemsCountDelta > 0)
                {
                    // Created valid and inactive, with the delta as both counts, and added to the
                    // state at once so later passes find it.
                    entry = new ByCollectionsFilterEntry(this, dataPair.Collection, true, false, dataPair.ItemsCountDelta);
                    filterState.AddEntryFor(dataPair.Collection, entry);
                    changes.NewEntries.Add(entry);
                }
            }
        }

        protected override void UpdateOnMainThread(ItemsContainerTrackerContext<ByCollectionsFilterChange> ctx)
        {
            ByCollectionsFilterChange changes = ctx.Result;
            ByCollectionsFilterState filterState = (ByCollectionsFilterState)ctx.State;

            // When inverted, the count is the items outside any collection: 100 container items
            // with 30 registered gives 70.
            this.ItemsCount = IsInverted ? Math.Abs(mContainerTracker.Container.Count - filterState.ItemsCount) : filterState.ItemsCount;
            // The state's dictionary is immutable and replaced on every add or remove, so this
            // reference stays a stable snapshot for DynamicEntries.
            mEntityDictionary = filterState.EntityDictionary;

            bool needsInvalidation = false;
            if (changes.RemovedEntries.Any())
            {
                needsInvalidation = true;
                // Removed entries leave the active set before the Remove notification for the
                // entry list is raised.
                DeactivateEntries(changes.RemovedEntries);
                RaiseEntriesChanged(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, changes.RemovedEntries);
            }
            if (changes.NewEntries.Any())
            {
                needsInvalidation = true;
                RaiseEntriesChanged(System.Collections.Specialized.NotifyCollectionChangedAction.Add, changes.NewEntries);
            }
            if (changes.EntriesToUpdate.Any())
            {
                needsInvalidation = true;
                foreach (var pair in changes.EntriesToUpdate)
                {
                    // Applies the background count to the notifying property on the main thread.
                    pair.ItemsCount = pair.BackgroundItemsCount;
                }
            }
            // Any entry change triggers OnItemsAvailableForFiltering once, after all the
            // notifications.
            if (needsInvalidation)
                OnItemsAvailableForFiltering();
        }

        private void OnItemsCollectionRenamedEventHandler(ItemsCollectionRenamed evnt)
        {
            // Deferred until the application is idle. Every entry refreshes its name because the
            // event's collection is not inspected, and DisplayName only notifies on a real change.
            mDispatcher.OnApplicationIdle(() =>
             {
                 foreach (var pair in mEntityDictionary.Values)
                 {
                     pair.RefreshDisplayName();
                 }
             }
            );
        }

        private void OnItemsAddedToCollectionEventHandler(ItemsAddedToCollection evnt)
        {
            // Copied once so the null check and both callbacks use the same tracker even if the
            // field changes.
            ItemsContainerTracker<ByCollectionsFilterChange> tracker = mContainerTracker;
            if (tracker == null)
            {
                return;
            }
            // The first delegate builds a fresh change in ctx.Result, and the second runs
            // UpdateOnMainThread with it. IDs not in the tracked container are ignored, and an ID
            // already registered for the collection adds nothing.
            tracker.ExecuteAction((ctx) =>
            {
                IItemsCollection targetCollection = evnt.ItemsCollection;
                ByCollectionsFilterChange changes = CreateChangeData();
                var container = tracker.Container;
                ByCollectionsFilterState filterState = (ByCollectionsFilterState)ctx.State;
                ctx.Result = changes;

                foreach (var itemID in evnt.ItemIDs.Where(id => tracker.Container.ContainsItemWithID(id)))
                {
                    if (filterState.RegisterForItem(itemID, targetCollection))
                    {
                        ctx.Result.IncrementCountDelta(evnt.ItemsCollection, 1);
                    }
                }

                // Reuses the item-pass step to turn the deltas into new, updated or removed
                // entries.
                OnProcessingItemsOnBackgroundFinished(ctx);
            },
            (ctx) =>
            {
                UpdateOnMainThread(ctx);
            });
        }

        /// <summary>
        /// Mirror of the added handler: only pairs actually registered decrement the count, so
        /// removing an untracked item changes nothing.
        /// </summary>
        private void OnItemsRemovedFromCollectionEventHandler(ItemsRemovedFromCollection evnt)
        {
            ItemsContainerTracker<ByCollectionsFilterChange> tracker = mContainerTracker;
            if (tracker == null)
            {
                return;
            }
            tracker.ExecuteAction((ctx) =>
            {
                IItemsCollection targetCollection = evnt.ItemsCollection;
                ByCollectionsFilterChange changes = CreateChangeData();
                var container = tracker.Container;
                ByCollectionsFilterState filterState = (ByCollectionsFilterState)ctx.State;
                ctx.Result = changes;

                foreach (var itemID in evnt.ItemIDs.Where(id => tracker.Container.ContainsItemWithID(id)))
                {
                    if (filterState.UnregisterForItem(itemID, targetCollection))
                    {
                        ctx.Result.DecrementCountDelta(evnt.ItemsCollection, 1);
                    }
                }

                OnProcessingItemsOnBackgroundFinished(ctx);
            },
            (ctx) =>
            {
                UpdateOnMainThread(ctx);
            });
        }
    }
}
