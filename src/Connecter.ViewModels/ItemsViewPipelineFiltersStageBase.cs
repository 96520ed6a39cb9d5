/*
 * Keeps a filtered copy of the items held by a wrapped container and reports changes to that copy
 * as events. The constructor subscribes to the container's events. Add and Remove notifications
 * are passed through the abstract FilterItems(items) and then applied to the immutable mItems
 * array. Item, file-format and file-description notifications are forwarded only when they concern
 * an item that is currently kept. A full refilter compares the old and new arrays and raises one
 * ItemsChanged followed by CollectionChanged Remove and/or Add. Work runs through
 * ExecuteOperationAsync with a cancellation token, and OnDispose undoes the subscriptions.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using sybelio.Collections;
using sybelio;

namespace Connecter.ViewModels
{
    /// <summary>
    /// Base for items view pipeline filters stages.
    /// </summary>
    internal abstract class ItemsViewPipelineFiltersStageBase : ItemsViewPipelineStageBase, IItemsContainer, IItemsViewPipelineFilteringStage
    {
        /// <summary>
        /// A wrapped items container.
        /// </summary>
        protected readonly IItemsContainer mItemsContainer;

        /// <summary>
        /// The filtered items.
        /// </summary>
        protected ImmutableArray<ItemSupplyResult> mItems = ImmutableArray<ItemSupplyResult>.Empty;

        #region IItemsViewPipelineStage Implementation

        /// <summary>
        /// Occurs when an item is changing.
        /// </summary>
        public event ObjectChangeEventHandler<IBaseItem> ItemChanging;

        /// <summary>
        /// Occurs when an item is changed.
        /// </summary>
        public event ObjectChangeEventHandler<IBaseItem> ItemChanged;

        /// <summary>
        /// Occurs when a file description is changed.
        /// </summary>
        public event ObjectChangeEventHandler<FileDescription> FileDescriptionChanged;

        /// <summary>
        /// Occurs when a file format data is changed.
        /// </summary>
        public event ObjectChangeEventHandler<FileFormatData> FileFormatDataChanged;

        /// <summary>
        /// Occurs when the collection changes.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Occurs when the item source changes.
        /// </summary>
        public event SingleValueArgsEventHandler<ItemsViewPipelineFilteringStageItemsChange> ItemsChanged;

        /// <summary>
        /// A count of items.
        /// </summary>
        public int Count { get { return mItems.Length; } }

        /// <summary>
        /// Initialize.
        /// </summary>
        public virtual void Initialize()
        {
        }

        #endregion
        #region IItemsContainer Implementation

        /// <summary>
        /// Contains check for item.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns><c>true</c> if contains.</returns>
        public bool Contains(IBaseItem item)
        {
            // Uses Equals on each result, so the cost is linear in Count, and an empty array gives
            // false.
            return mItems.Any(r => r.Result.Equals(item));
        }

        #endregion
        #region IEnumerable<ItemSupplyResult> Implementation

        /// <summary>
        /// GetEnumerator implementation.
        /// </summary>
        /// <returns>The enumerator.</returns>
        public IEnumerator<ItemSupplyResult> GetEnumerator()
        {
            // The cast selects the interface enumerator of ImmutableArray, which enumerates a
            // snapshot that later reassignments of mItems do not affect.
            return ((IEnumerable<ItemSupplyResult>)mItems).GetEnumerator();
        }

        #endregion
        #region IEnumerable Implementation

        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic enumerator delegates to the generic one, so both see the same
            // snapshot.
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Filter items.
        /// </summary>
        /// <param name="items">The items to filter.</param>
        /// <returns>The filtered items.</returns>
        protected abstract ImmutableArray<ItemSupplyResult> FilterItems(IEnumerable<ItemSupplyResult> items);

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="itemsContainer">The items container.</param>
        public ItemsViewPipelineFiltersStageBase(IItemsContainer itemsContainer)
        {
            // mItems is not filled here, so Count stays 0 until FilterItems() runs or the
            // container reports added items.
            mItemsContainer = itemsContainer;

            // Each of these five subscriptions has a matching unsubscription in OnDispose; adding
            // an event here without removing it there keeps this stage reachable from the
            // container.
            mItemsContainer.ItemChanged += OnItemsContainerItemChangedEventHandler;
            mItemsContainer.ItemChanging += OnItemsContainerItemChangingEventHandler;
            mItemsContainer.CollectionChanged += OnItemsContainerCollectionChangedEventHandler;
            mItemsContainer.FileFormatDataChanged += OnItemsContainerFileFormatDataChangedEventHandler;
            mItemsContainer.FileDescriptionChanged += OnItemsContainerFileDescriptionChangedEventHandler;
        }

        /// <summary>
        /// Filter items.
        /// </summary>
        protected void FilterItems()
        {
            // Recomputes the whole filtered set from the container and publishes only the
            // difference.
            ExecuteOperationAsync(async cancellation =>
            {
                await Task.Run(() =>
                {
                    // The container itself is passed as the IEnumerable, so the subclass filter
                    // sees every current item.
                    var items = FilterItems(mItemsContainer);

                    // LINQ Except uses default equality and returns distinct elements. For
                    // example, old [A,B,C] and new [B,C,D] give removed [A] and, on the next line,
                    // added [D].
                    var removed = mItems.Except(items).ToImmutableArray();
                    var added = items.Except(mItems).ToImmutableArray();
                    // Cancellation is checked after the diff is computed but before mItems is
                    // replaced, so a cancelled run leaves the state and listeners untouched.
                    cancellation.ThrowIfCancellationRequested();

                    mItems = items;

                    // If the refilter yields the same set, no event is raised at all.
                    if (removed.Any() || added.Any())
                    {
                        // ItemsChanged carries the full new array plus both deltas and is raised
                        // before the CollectionChanged events, with Remove raised before Add.
                        RaiseFilteringStageItemsChangedEvent(new ItemsViewPipelineFilteringStageItemsChange(mItems, added, removed));

                        if (removed.Any())
                        {
                            RaiseCollectionChangedEvent(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed));
                        }
                        if (added.Any())
                        {
                            RaiseCollectionChangedEvent(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, added));
                        }
                    }
                }, cancellation);
            });                    
        }

        /// <summary>
        /// Raise collection changed event.
        /// </summary>
        /// <param name="e">The event args.</param>
        protected void RaiseCollectionChangedEvent(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Raise items changed event.
        /// </summary>
        /// <param name="change">The items change.</param>
        protected void RaiseFilteringStageItemsChangedEvent(ItemsViewPipelineFilteringStageItemsChange change)
        {
            ItemsChanged?.Invoke(this, new SingleValueEventArgs<ItemsViewPipelineFilteringStageItemsChange>(change));
        }

        /// <summary>
        /// Adds items.
        /// </summary>
        /// <param name="items">The items.</param>
        protected void AddItems(IEnumerable<ItemSupplyResult> items)
        {
            // First filter items so not to update old view again.
            ExecuteOperationAsync(async cancellation =>
            {
                await Task.Run(() =>
                {
                    // Only the incoming items that pass the filter are kept, so items that fail it
                    // never reach mItems or the listeners.
                    var filteredItems = FilterItems(items);

                    if (filteredItems.Any())
                    {
                        // AddRange appends at the end, so added items follow existing ones and are
                        // not re-sorted.
                        mItems = mItems.AddRange(filteredItems);

                        // A batch with no item passing the filter raises nothing.
                        RaiseFilteringStageItemsChangedEvent(ItemsViewPipelineFilteringStageItemsChange.WithAddedItems(mItems, filteredItems));
                        RaiseCollectionChangedEvent(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, filteredItems));
                    }
                }, cancellation);
            });
        }

        /// <summary>
        /// Removes items.
        /// </summary>
        /// <param name="items">The items.</param>
        protected void RemoveItems(IEnumerable<ItemSupplyResult> items)
        {
            ExecuteOperationAsync(async cancellation =>
            {
                // The removed items are filtered too, so only those that could have been kept are
                // taken out of mItems. This runs inside the operation without Task.Run.
                var filteredItems = FilterItems(items);

                if (filteredItems.Any())
                {
                    // RemoveRange matches by default equality; items not present are skipped.
                    mItems = mItems.RemoveRange(filteredItems);

                    // The listeners receive the array after removal together with the removed
                    // items.
                    RaiseFilteringStageItemsChangedEvent(ItemsViewPipelineFilteringStageItemsChange.WithRemovedItems(mItems, filteredItems));
                    RaiseCollectionChangedEvent(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, filteredItems));
                }
            });
        }

        #region Source Event Handlers

        private void OnItemsContainerItemChangingEventHandler(object sender, ObjectChangeEventArgs<IBaseItem> e)
        {
            ExecuteOperationAsync(async cancellation =>
            {
            await Task.Run(() =>
            { 
                // Comparing IBaseItem with == tests references, so the event passes only for the
                // very instance held in mItems. The same args object is forwarded with this stage
                // as sender.
                if (mItems.Any(r => r.Result == e.Object))
                {
                    ItemChanging?.Invoke(this, e);
                }
            }, cancellation);
            });
        }
        private void OnItemsContainerItemChangedEventHandler(object sender, ObjectChangeEventArgs<IBaseItem> e)
        {
            ExecuteOperationAsync(async cancellation =>
            {
                await Task.Run(() =>
                {
                    // The same reference check as for ItemChanging, applied after the change.
                    if (mItems.Any(r => r.Result == e.Object))
                    { 
                        ItemChanged?.Invoke(this, e);
                    }
                }, cancellation);
            });
        }
        private void OnItemsContainerFileFormatDataChangedEventHandler(object sender, ObjectChangeEventArgs<FileFormatData> e)
        {
            ExecuteOperationAsync(async cancellation =>
            {
                await Task.Run(() =>
                {
                    // The event is forwarded if any kept item's FileFormatData equals the changed
                    // object by ==, so a shared format object is reported once, not once per item.
                    if (mItems.Any(r => r.Result.FileFormatData == e.Object))
                    {
                        FileFormatDataChanged?.Invoke(this, e);
                    }
                }, cancellation);
            });
        }
        private void OnItemsContainerFileDescriptionChangedEventHandler(object sender, ObjectChangeEventArgs<FileDescription> e)
        {
            ExecuteOperationAsync(async cancellation =>
            {
                await Task.Run(() =>
                {
                    // The check matches on FileDescription in the same way as for file format
                    // data.
                    if (mItems.Any(r => r.Result.FileDescription == e.Object))
                    {
                        FileDescriptionChanged?.Invoke(this, e);
                    }
                }, cancellation);
            });
        }
        private void OnItemsContainerCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are translated. Replace, Move and Reset reach the default branch
            // and leave mItems unchanged.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        // The added items are extracted as ItemSupplyResult and go through the
                        // same filter-and-append path as AddItems.
                        AddItems(e.GetAddedItems<ItemSupplyResult>());
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        RemoveItems(e.GetRemovedItems<ItemSupplyResult>());
                        break;
                    }
                default:
                    break;
            }
        }

        #endregion

        /// <summary>
        /// On dispose.
        /// </summary>
        protected override void OnDispose()
        {
            // The base cleanup runs first, and then the container subscriptions are removed so the
            // container no longer references this stage.
            base.OnDispose();

            mItemsContainer.ItemChanged -= OnItemsContainerItemChangedEventHandler;
            mItemsContainer.ItemChanging -= OnItemsContainerItemChangingEventHandler;
            mItemsContainer.CollectionChanged -= OnItemsContainerCollectionChangedEventHandler;
            mItemsContainer.FileFormatDataChanged -= OnItemsContainerFileFormatDataChangedEventHandler;
            mItemsContainer.FileDescriptionChanged -= OnItemsContainerFileDescriptionChangedEventHandler;

            // The cached items are cleared without raising CollectionChanged or ItemsChanged, so
            // Count becomes 0 silently.
            mItems = mItems.Clear();
        }
    }
}
