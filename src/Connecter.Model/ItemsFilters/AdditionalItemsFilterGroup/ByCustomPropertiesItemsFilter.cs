/*
 * Builds one dynamic filter entry for each distinct "name: value" string taken from the items'
 * custom properties, and filters items by the entries the user activates. Background callbacks
 * from the container tracker register each item and string pair in the session state and collect
 * per-string count deltas in a change object. OnProcessingItemsOnBackgroundFinished turns those
 * deltas into new, updated or removed entries, and UpdateOnMainThread publishes them and runs
 * filtering again. Three message bus handlers reuse the same background and main-thread pair when
 * a property is added to an item, removed from it, or changes value.
 */
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using System.Collections.Generic;
using System;
using System.Collections.Immutable;
using System.Collections.Specialized;
using System.Linq;

namespace Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup
{
    internal class ByCustomPropertiesItemsFilter : AdditionalItemsFilterBase<CustomPropertyFilterEntry, ByCustomPropertiesItemsFilterChange>
    {
        public const string FilterID = "Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup.ByCustomPropertiesItemsFilter";

        /// <summary>
        /// Display names of the active entries. The set is replaced on each change rather than
        /// changed in place, so a filter built by CreateFilter keeps the set it captured.
        /// </summary>
        private ImmutableHashSet<string> mPropertyInfoHashset = ImmutableHashSet<string>.Empty;

        /// <summary>
        /// Main-thread snapshot of the session state's entries, keyed by property string.
        /// UpdateOnMainThread assigns it and OnDetachFromContainer empties it; DynamicEntries reads
        /// from it.
        /// </summary>
        private IReadOnlyDictionary<string, CustomPropertyFilterEntry> mEntityDictionary = ImmutableDictionary<string, CustomPropertyFilterEntry>.Empty;

        protected override string ItemPropertyName => "CustomProperties";

        public override string IconResourceName => "VersionControlSyncQueueIconGeometry";

        public override string DynamicEntriesDisplayName => "CUSTOM PROPERTIES";

        public override IEnumerable<IDynamicFilterPluginEntry> DynamicEntries => mEntityDictionary.Values;

        /// <summary>
        /// The handlers are registered here but return at once while mContainerTracker is null.
        /// </summary>
        public ByCustomPropertiesItemsFilter(ItemsFiltersPluginGroupBase group, IDispatcherService dispatcher) : base(group, dispatcher, FilterID, "Custom Properties", "Filter assets with custom properties", true)
        {
            OrderingPriority = 64;
            MessageBus.RegisterEventHandler<CustomPropertyInstancesAddedToItem>(OnPropertyInstancesAddedToItemEventHandler);
            MessageBus.RegisterEventHandler<CustomPropertyInstancesRemovedFromItem>(OnPropertyInstancesRemovedFromItemEventHandler);
            MessageBus.RegisterEventHandler<CustomPropertyInstanceValueChanged>(OnCustomPropertyInstanceValueChangedEventHandler);
        }

        /// <summary>
        /// When not inverted, the first predicate passes an item that has any custom property and,
        /// if some entry is active, at least one property string found in the active set. With no
        /// active entry, every item with properties passes. For example, with only "Color: Red"
        /// active, an item with Color Blue and Size L yields "Color: Blue" and "Size: L" and is
        /// excluded. The set is copied to a local, so entries activated later need a new filter.
        /// </summary>
        public override ItemsFilter CreateFilter()
        {
            if (IsInverted)
            {
                return base.CreateFilter();
            }

            var propertyInfoHashset = mPropertyInfoHashset;
            return new ItemsFilter(this, IsInverted,
                (item, filter) => TargetsItemCore(item) && (
                    propertyInfoHashset.IsEmpty()
                    || EnumeratePropertyInfoList(item).Any(i => propertyInfoHashset.Contains(i))),
                (item, filter) => TargetsItemCore(item)
                );
        }

        /// <summary>
        /// Only the count of properties matters here, not their values: any item with at least one
        /// custom property is a target.
        /// </summary>
        protected override bool TargetsItemCore(IBaseItem item)
        {
            return item.CustomProperties.Any();
        }

        protected override object CreateSessionState()
        {
            return new CustomPropertyFilterSessionState();
        }

        protected override ByCustomPropertiesItemsFilterChange CreateChangeData()
        {
            return new ByCustomPropertiesItemsFilterChange(IsInverted);
        }

        /// <summary>
        /// Names already in the active set are skipped, so duplicate or already active entries
        /// raise nothing. A single Add notification lists only the names newly added, and none is
        /// raised when nothing changed. IsActive is not set here; Activate sets it before calling.
        /// </summary>
        internal void ActivateEntries(IEnumerable<CustomPropertyFilterEntry> entries)
        {
            List<CustomPropertyFilterEntry> changedEntries = new List<CustomPropertyFilterEntry>();
            foreach (var entry in entries)
            {
                if (mPropertyInfoHashset.Contains(entry.DisplayName))
                    continue;
                mPropertyInfoHashset = mPropertyInfoHashset.Add(entry.DisplayName);
                changedEntries.Add(entry);
            }

            if (changedEntries.Any())
            {
                RaiseActiveEntriesChanged(NotifyCollectionChangedAction.Add, changedEntries);
            }
        }

        /// <summary>
        /// Mirrors ActivateEntries, and also clears IsActive on each entry it removes. Entries that
        /// are not in the set are skipped without an event.
        /// </summary>
        internal void DeactivateEntries(IEnumerable<CustomPropertyFilterEntry> entries)
        {
            List<CustomPropertyFilterEntry> changedEntries = new List<CustomPropertyFilterEntry>();
            foreach (var entry in entries)
            {
                if (!mPropertyInfoHashset.Contains(entry.DisplayName))
                    continue;
                mPropertyInfoHashset = mPropertyInfoHashset.Remove(entry.DisplayName);
                changedEntries.Add(entry);
                entry.IsActive = false;
            }

            if (changedEntries.Any())
            {
                RaiseActiveEntriesChanged(NotifyCollectionChangedAction.Remove, changedEntries);
            }
        }

        /// <summary>
        /// The cleanup runs only if mContainerTracker is still set after the base call. It empties
        /// the active set and raises one Remove notification listing every former entry.
        /// </summary>
        protected override void OnDetachFromContainer()
        {
            base.OnDetachFromContainer();
            if (mContainerTracker != null)
            {
                mPropertyInfoHashset = ImmutableHashSet<string>.Empty;
                if (mEntityDictionary.Any())
                {
                    var changedEntries = mEntityDictionary.Values.ToList();
                    mEntityDictionary = ImmutableDictionary<string, CustomPropertyFilterEntry>.Empty;
                    RaiseEntriesChanged(NotifyCollectionChangedAction.Remove, changedEntries);
                }
            }
        }

        /// <summary>
        /// Skips the main-thread step when the batch changed neither the items count nor any
        /// property string.
        /// </summary>
        protected override bool ShouldCancelUpdateOnMainThread(ItemsContainerTrackerContext<ByCustomPropertiesItemsFilterChange> ctx)
        {
            return ctx.Result.ItemsDelta == 0
                && ctx.Result.Changes.Count == 0;
        }

        /// <summary>
        /// A count rises only when RegisterForItem returns true, which matches the removal path,
        /// where a count falls only when UnregisterForItem returns true.
        /// </summary>
        protected override void OnItemsAddedOnBackground(ItemsContainerTrackerContext<ByCustomPropertiesItemsFilterChange> ctx, IBaseItem item)
        {
            var state = (CustomPropertyFilterSessionState)ctx.State;
            string propertyInfo;

            foreach (var propertyInstance in item.CustomProperties)
            {
                propertyInfo = CreatePropertyInfo(propertyInstance);

                if (state.RegisterForItem(item.ID, propertyInfo))
                {
                    ctx.Result.IncrementCountDelta(propertyInfo);
                }
            }
        }

        protected override void OnItemsRemovedOnBackground(ItemsContainerTrackerContext<ByCustomPropertiesItemsFilterChange> ctx, IBaseItem item)
        {
            var state = (CustomPropertyFilterSessionState)ctx.State;
            string propertyInfo;
            foreach (var propertyInstance in item.CustomProperties)
            {
                propertyInfo = CreatePropertyInfo(propertyInstance);
                // Decrements only for pairs the item was registered for.
                if (state.UnregisterForItem(item.ID, propertyInfo))
                {
                    ctx.Result.DecrementCountDelta(propertyInfo);
                }
            }
        }

        /// <summary>
        /// For each property string, the net delta is added to the existing entry's
        /// BackgroundItemsCount, which is clamped at 0. At 0 the entry leaves the state and the
        /// active set and is queued for removal; otherwise it is queued for update. For example,
        /// "Size: L" at 3 with a delta of -3 is removed, and with +2 it becomes 5 and is updated.
        /// </summary>
        protected override void OnProcessingItemsOnBackgroundFinished(ItemsContainerTrackerContext<ByCustomPropertiesItemsFilterChange> ctx)
        {
            var result = ctx.Result;
            var state = (CustomPropertyFilterSessionState)ctx.State;

            CustomPropertyFilterEntry? entry;
            foreach (var changeData in result.Changes.Values)
            {
                entry = null;
                if (state.EntityDictionary.TryGetValue(changeData.PropertyInfo, out entry))
                {
                    entry.BackgroundItemsCount += changeData.ItemsCountDelta;

                    if (entry.BackgroundItemsCount == 0)
                    {
                        state.RemoveEntry(entry);
                        mPropertyInfoHashset = mPropertyInfoHashset.Remove(entry.DisplayName);

                        result.RemovedEntries.Add(entry);
                    }
                    else
                    {
                        result.EntriesToUpdate.Add(entry);
                    }

                    continue;
                }
                else
                {
                    // An unknown string becomes a new valid, inactive entry only if its net delta
                    // is positive. A net zero, such as one add and one remove in the same batch,
                    // creates nothing.
                    if (changeData.ItemsCountDelta > 0)
                    {
                        entry = new CustomPropertyFilterEntry(this, changeData.PropertyInfo, true, false, changeData.ItemsCountDelta);
                        state.AddEntryFor(changeData.PropertyInfo, entry);
                        result.NewEntries.Add(entry);
                    }
                }
            }
        }

        /// <summary>
        /// Non-inverted, ItemsCount is the state's count. Inverted, it is the distance from the
        /// container's size: for 100 items with a state count of 30 it is 70.
        /// </summary>
        protected override void UpdateOnMainThread(ItemsContainerTrackerContext<ByCustomPropertiesItemsFilterChange> ctx)
        {
            var result = ctx.Result;
            var state = (CustomPropertyFilterSessionState)ctx.State;

            ItemsCount = IsInverted
                ? Math.Abs(mContainerTracker!.Container.Count - state.ItemsCount)
                : state.ItemsCount;
            mEntityDictionary = state.EntityDictionary;

            bool shouldExecuteFilter = false;
            // Removals are raised before additions. Filtering runs again only if some entry was
            // removed, added or updated.
            if (result.RemovedEntries.Any())
            {
                shouldExecuteFilter = true;
                RaiseEntriesChanged(NotifyCollectionChangedAction.Remove, result.RemovedEntries);
            }
            if (result.NewEntries.Any())
            {
                shouldExecuteFilter = true;
                RaiseEntriesChanged(NotifyCollectionChangedAction.Add, result.NewEntries);
            }
            if (result.EntriesToUpdate.Any())
            {
                shouldExecuteFilter = true;
                foreach (var entry in result.EntriesToUpdate)
                {
                    // The displayed count catches up with the background count only here, on the
                    // main thread.
                    entry.ItemsCount = entry.BackgroundItemsCount;
                }
            }

            if (shouldExecuteFilter)
            {
                OnItemsAvailableForFiltering();
            }
        }

        /// <summary>
        /// Builds strings in the same format as the counting code, so filter matching and entry
        /// keys agree.
        /// </summary>
        private IEnumerable<string> EnumeratePropertyInfoList(IBaseItem item)
        {
            return item.CustomProperties.Select(p => CreatePropertyInfo(p));
        }

        /// <summary>
        /// For example, a property named "Color" whose value is shown as "Red" gives "Color: Red".
        /// This string is both the entry's key and its display name.
        /// </summary>
        private string CreatePropertyInfo(ICustomPropertyInstance propertyInstance)
        {
            return string.Format("{0}: {1}", propertyInstance.Name, propertyInstance.GetValueAsDisplayString());
        }

        /// <summary>
        /// Same format, but it shows the given value instead of the current one. The value-changed
        /// handler uses it to rebuild the string from before the change.
        /// </summary>
        private string CreatePropertyInfoForValue(ICustomPropertyInstance propertyInstance, object? value)
        {
            return string.Format("{0}: {1}", propertyInstance.Name, propertyInstance.GetValueAsDisplayString(value));
        }

        /// <summary>
        /// Moves every item registered under the old string to the new one. For example, Color
        /// changing from Red to Blue on two items gives "Color: Red" -2 and "Color: Blue" +2. The
        /// shared finishing step then turns these deltas into entry changes.
        /// </summary>
        private void OnCustomPropertyInstanceValueChangedEventHandler(CustomPropertyInstanceValueChanged evnt)
        {
            var containerTracker = mContainerTracker;
            if (containerTracker == null)
            {
                return;
            }

            containerTracker.ExecuteAction(delegate (ItemsContainerTrackerContext<ByCustomPropertiesItemsFilterChange> ctx)
            {
                var propertyInstance = evnt.PropertyInstance;
                var change = CreateChangeData();
                var container = containerTracker.Container;
                var state = (CustomPropertyFilterSessionState)ctx.State;
                ctx.Result = change;

                var newPropertyInfo = CreatePropertyInfo(propertyInstance);
                var oldPropertyInfo = CreatePropertyInfoForValue(propertyInstance, evnt.OldValue);
                var itemIDs = state.GetItemIDsFor(oldPropertyInfo);

                // ToArray completes the lookup before the loop below changes the registrations
                // that itemIDs was read from.
                var items = container
                    .Where(r => itemIDs.Contains(r.Result.ID))
                    .Select(r => r.Result)
                    .ToArray();

                foreach (var item in items)
                {
                    if (state.UnregisterForItem(item.ID, oldPropertyInfo))
                    {
                        change.DecrementCountDelta(oldPropertyInfo);
                    }

                    if (state.RegisterForItem(item.ID, newPropertyInfo))
                    {
                        change.IncrementCountDelta(newPropertyInfo);
                    }
                }

                OnProcessingItemsOnBackgroundFinished(ctx);
            }, delegate (ItemsContainerTrackerContext<ByCustomPropertiesItemsFilterChange> ctx)
            {
                UpdateOnMainThread(ctx);
            });
        }

        /// <summary>
        /// Registers the new properties for one item. An item outside the tracked container cancels
        /// the update and leaves the counts unchanged.
        /// </summary>
        private void OnPropertyInstancesAddedToItemEventHandler(CustomPropertyInstancesAddedToItem evnt)
        {
            var containerTracker = mContainerTracker;
            if (containerTracker == null)
            {
                return;
            }

            containerTracker.ExecuteAction(delegate (ItemsContainerTrackerContext<ByCustomPropertiesItemsFilterChange> ctx)
            {
                var item = evnt.Item;
                if (!containerTracker.Container.Contains(item))
                {
                    ctx.CancelUpdate = true;
                    return;
                }

                var change = CreateChangeData();
                var container = containerTracker.Container;
                var state = (CustomPropertyFilterSessionState)ctx.State;
                ctx.Result = change;

                string propertyInfo;
                foreach (var propertyInstance in evnt.PropertyInstances)
                {
                    propertyInfo = CreatePropertyInfo(propertyInstance);
                    if (state.RegisterForItem(item.ID, propertyInfo))
                    {
                        ctx.Result.IncrementCountDelta(propertyInfo);
                    }
                }

                OnProcessingItemsOnBackgroundFinished(ctx);
            }, delegate (ItemsContainerTrackerContext<ByCustomPropertiesItemsFilterChange> ctx)
            {
                UpdateOnMainThread(ctx);
            });
        }

        /// <summary>
        /// Reverses OnPropertyInstancesAddedToItemEventHandler for the given properties, with the
        /// same container check and cancellation.
        /// </summary>
        private void OnPropertyInstancesRemovedFromItemEventHandler(CustomPropertyInstancesRemovedFromItem evnt)
        {
            var containerTracker = mContainerTracker;
            if (containerTracker == null)
            {
                return;
            }

            containerTracker.ExecuteAction(delegate (ItemsContainerTrackerContext<ByCustomPropertiesItemsFilterChange> ctx)
            {
                var item = evnt.Item;
                if (!containerTracker.Container.Contains(item))
                {
                    ctx.CancelUpdate = true;
                    return;
                }

                var change = CreateChangeData();
                var container = containerTracker.Container;
                var state = (CustomPropertyFilterSessionState)ctx.State;
                ctx.Result = change;

                string propertyInfo;
                foreach (var propertyInstance in evnt.PropertyInstances)
                {
                    propertyInfo = CreatePropertyInfo(propertyInstance);
                    // Only pairs this item was actually registered for are decremented, as on the
                    // container removal path.
                    if (state.UnregisterForItem(item.ID, propertyInfo))
                    {
                        ctx.Result.DecrementCountDelta(propertyInfo);
                    }
                }

                OnProcessingItemsOnBackgroundFinished(ctx);
            }, delegate (ItemsContainerTrackerContext<ByCustomPropertiesItemsFilterChange> ctx)
            {
                UpdateOnMainThread(ctx);
            });
        }
    }

    /// <summary>
    /// Holds two counts. BackgroundItemsCount changes during background processing, and
    /// UpdateOnMainThread copies it into the ItemsCount that is shown.
    /// </summary>
    internal class CustomPropertyFilterEntry : AdditonalItemsFilterDynamicEntryBase
    {
        private readonly ByCustomPropertiesItemsFilter mFilter;
        private int mBackgroundItemsCount;

        /// <summary>
        /// Negative values are stored as 0. For example, 2 plus a delta of -3 becomes 0, which then
        /// removes the entry.
        /// </summary>
        internal int BackgroundItemsCount
        {
            get => mBackgroundItemsCount;
            set
            {
                if (value < 0)
                {
                    mBackgroundItemsCount = 0;
                    return;
                }
                mBackgroundItemsCount = value;
            }
        }

        public CustomPropertyFilterEntry(ByCustomPropertiesItemsFilter filter, string displayName, bool isValid, bool isActive, int itemsCount)
            : base(isValid, isActive)
        {
            mFilter = filter;
            mDisplayName = displayName;
            mItemsCount = itemsCount;
            mBackgroundItemsCount = itemsCount;
        }

        /// <summary>
        /// IsActive is set first, then the name is added to the filter's active set. A name already
        /// in the set raises no event.
        /// </summary>
        public override void Activate()
        {
            IsActive = true;
            mFilter.ActivateEntries(new[] { this });
        }

        /// <summary>
        /// Returns false without doing anything when the entry is not active.
        /// </summary>
        public override bool Deactivate()
        {
            if (IsActive)
            {
                IsActive = false;
                mFilter.DeactivateEntries(new[] { this });
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Collects the per-string deltas for one batch, plus the entry outcomes that
    /// OnProcessingItemsOnBackgroundFinished fills in and UpdateOnMainThread consumes.
    /// </summary>
    internal class ByCustomPropertiesItemsFilterChange : AdditionalFilterContainerChange
    {
        public readonly Dictionary<string, ItemCustomPropertyChangeData> Changes;
        public readonly List<CustomPropertyFilterEntry> NewEntries = new List<CustomPropertyFilterEntry>();
        public readonly List<CustomPropertyFilterEntry> RemovedEntries = new List<CustomPropertyFilterEntry>();
        public readonly List<CustomPropertyFilterEntry> EntriesToUpdate = new List<CustomPropertyFilterEntry>();

        public ByCustomPropertiesItemsFilterChange(bool isFilterInverted) : base(isFilterInverted)
        {
            Changes = new Dictionary<string, ItemCustomPropertyChangeData>();
        }

        /// <summary>
        /// The first call for a string creates its record. DecrementCountDelta does the same, so a
        /// record may start with a negative delta.
        /// </summary>
        public void IncrementCountDelta(string propertyInfo, int count = 1)
        {
            ItemCustomPropertyChangeData? changeData = null;
            if (!Changes.TryGetValue(propertyInfo, out changeData))
            {
                changeData = new ItemCustomPropertyChangeData(propertyInfo);
                Changes.Add(propertyInfo, changeData);
            }

            changeData.ItemsCountDelta += count;
        }

        public void DecrementCountDelta(string propertyInfo, int count = 1)
        {
            ItemCustomPropertyChangeData? changeData = null;
            if (!Changes.TryGetValue(propertyInfo, out changeData))
            {
                changeData = new ItemCustomPropertyChangeData(propertyInfo);
                Changes.Add(propertyInfo, changeData);
            }

            changeData.ItemsCountDelta -= count;
        }
    }

    /// <summary>
    /// The net change in the number of items for one property string within a batch. It may be zero
    /// or negative.
    /// </summary>
    internal class ItemCustomPropertyChangeData
    {
        public readonly string PropertyInfo;
        public int ItemsCountDelta;

        public ItemCustomPropertyChangeData(string propertyInfo)
        {
            PropertyInfo = propertyInfo;
        }
    }

    /// <summary>
    /// RemoveEntry works by DisplayName because, in this filter, the display name is the same
    /// property string used as the key in AddEntryFor.
    /// </summary>
    internal class CustomPropertyFilterSessionState
        : CommonFilterSessionState<string, CustomPropertyFilterEntry>
    {
        public override void RemoveEntry(CustomPropertyFilterEntry entry)
        {
            mEntityDictionary = mEntityDictionary.Remove(entry.DisplayName);
        }
    }
}
