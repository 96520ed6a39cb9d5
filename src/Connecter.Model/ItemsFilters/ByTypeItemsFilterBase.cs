/*
 * Filters a container's items by file extension for one item type, with one toggleable entry per
 * extension. Initialize builds the entries from GetExtensions and subscribes to type-system
 * extension changes. AttachToContainer starts a tracker that runs ProcessItemsOnBackground to
 * compute count deltas, then UpdateOnMainThread to apply them to the filter total and to each
 * entry. Which extensions are active lives in mActiveExtensions, an immutable set that
 * UpdateCachedFilter captures into the ItemsFilter returned by CreateFilter, so every change to
 * that set has to be followed by UpdateCachedFilter. Initialize should run before attaching,
 * because the tracker state copies mAllExtensions at attach time.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio;
using sybelio.ComponentModel;
using sybelio.Diagnostics;

namespace Connecter.Model.ItemsFilters
{
    internal abstract class ByTypeItemsFilterBase : ItemsFilterPluginBase, IDynamicItemsFilterPlugin, IItemsFilterPlugin, IOrderable, INotifyPropertyChanged
    {
        #region Internal classes

        /// <summary>
        /// One entry per extension. Activate and Deactivate go through the owning filter so that
        /// the active set, the cached filter and the events stay in step with IsActive.
        /// </summary>
        private class DynamicFilterEntry : NotifyingPropertyChangeObject, IDynamicFilterPluginEntry, INotifyPropertyChanged
        {
            #region Private fields

            private ByTypeItemsFilterBase mFilter;
            /// <summary>
            /// The extension exactly as GetExtensions returned it. It is the key in
            /// mExtensionEntiryMap and the value stored in the active set, while DisplayName is
            /// only derived from it.
            /// </summary>
            internal readonly string Extension;
            private bool mIsActive;
            private bool mIsValid;
            private int mItemsCount;

            #endregion

            #region Public properties

            public bool IsActive
            {
                get
                {
                    return mIsActive;
                }
                set
                {
                    if (mIsActive == value)
                    {
                        return;
                    }

                    mIsActive = value;
                    OnPropertyChanged("IsActive");
                }
            }

            public bool IsValid
            {
                get
                {
                    return mIsValid;
                }
                set
                {
                    if (mIsValid == value)
                    {
                        return;
                    }

                    mIsValid = value;
                    OnPropertyChanged("IsValid");
                }
            }

            public string DisplayName { get; private set; }

            public double OrderingPriority
            {
                get
                {
                    return 0;
                }
            }

            public int ItemsCount
            {
                get
                {
                    return mItemsCount;
                }
                set
                {
                    if (mItemsCount == value)
                        return;

                    // Negative results clamp to zero, e.g. a count of 2 given a delta of -3
                    // becomes 2 - 3 = -1 and is stored as 0.
                    if (value < 0)
                        mItemsCount = 0;
                    else
                        mItemsCount = value;

                    OnPropertyChanged("ItemsCount");
                }
            }

            public DynamicFilterIconData IconData
            {
                get
                {
                    return null;
                }
            }

            #endregion Public properties

            #region Constructors

            public DynamicFilterEntry(ByTypeItemsFilterBase filter, string extension)
            {
                mFilter = filter;
                Extension = extension;
                // Strips leading and trailing dots and lowercases, e.g. ".JPG" becomes "jpg".
                DisplayName = extension.Trim(new[] { '.' }).ToLower();
                // New entries start active and valid, with a count of zero until the tracker
                // reports items.
                IsActive = true;
                IsValid = true;
            }

            /// <summary>
            /// Called when the filter detaches or its total drops to zero; the active state is
            /// kept.
            /// </summary>
            public void Invalidate()
            {
                IsValid = false;
                ItemsCount = 0;
            }

            #endregion Constructors

            #region Public methods

            /// <summary>
            /// IsActive is set first, because ActivateEntries only touches entries whose extension
            /// was not already in the active set.
            /// </summary>
            public void Activate()
            {
                IsActive = true;
                mFilter.ActivateEntries(new[] { this });
            }

            /// <summary>
            /// Returns true even when the extension was already inactive and nothing changed;
            /// IsActive is cleared inside DeactivateEntries.
            /// </summary>
            public bool Deactivate()
            {
                mFilter.DeactivateEntries(new[] { this });
                return true;
            }

            #endregion Public methods
        }

        /// <summary>
        /// Result of one background pass: net change to the total, per-extension deltas, and
        /// whether an extension rename was seen.
        /// </summary>
        private class ContainerChange
        {
            public readonly Dictionary<string, ContainerChangeExtensionData> Extensions;
            public int ItemsCount;
            public bool ItemsAvailableForFiltering;

            public ContainerChange()
            {
                // Case-insensitive, so "JPG" and "jpg" accumulate into one delta.
                Extensions = new Dictionary<string, ContainerChangeExtensionData>(StringComparer.OrdinalIgnoreCase);
            }
        }

        private class ContainerChangeExtensionData
        {
            /// <summary>
            /// Net change for this extension in one pass; negative when items were removed.
            /// </summary>
            public int ItemsCountDelta;
            public string Extension;

            public ContainerChangeExtensionData(string extension)
            {
                Extension = extension;
            }
        }

        /// <summary>
        /// Per-tracker state. AllExtensions is a copy of mAllExtensions taken at attach time, so
        /// extensions added later by the type system are not counted until the next attach.
        /// </summary>
        private class ItemsContainerSettionState
        {
            #region Properties

            public readonly HashSet<string> AllExtensions;

            #endregion Properties

            #region Members

            /// <summary>
            /// Set when a changing event removed an item under a tracked extension, cleared by the
            /// following changed event.
            /// </summary>
            public bool HasProcessedExtensionChangingEvent = false;

            #endregion Members

            #region Constructors
            public ItemsContainerSettionState(IEnumerable<string> extensions)
            {
                AllExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                AllExtensions.AddRange(extensions);
            }
            #endregion Constructors
        }

        #endregion Internal classes

        #region Non-public members

        protected readonly IItemTypeSystem mTypeSystem;
        protected readonly IDispatcherService mDispatcher;
        /// <summary>
        /// Extension to entry, case-insensitive; every value is a DynamicFilterEntry and is cast
        /// back to it elsewhere.
        /// </summary>
        protected readonly Dictionary<string, IDynamicFilterPluginEntry> mExtensionEntiryMap;
        /// <summary>
        /// Every extension that has an entry; TargetsItemCore reads it live.
        /// </summary>
        protected readonly HashSet<string> mAllExtensions;
        /// <summary>
        /// Immutable, so a filter built earlier keeps the set it captured; changes replace the
        /// field rather than mutate it.
        /// </summary>
        protected ImmutableHashSet<string> mActiveExtensions;

        private ItemsFilter mCachedFilter;
        /// <summary>
        /// Null while detached.
        /// </summary>
        private ItemsContainerTracker<ContainerChange> mContainerTracker;

        #endregion Non-public members

        #region Public properties

        /// <summary>
        /// Compared with the type-system event value so that only changes for this type are
        /// handled.
        /// </summary>
        protected abstract ItemTypeID ItemTypeID { get; }

        public IEnumerable<IDynamicFilterPluginEntry> DynamicEntries
        {
            get
            {
                return mExtensionEntiryMap.Values;
            }
        }

        public bool IsSubfilter
        {
            get
            {
                return false;
            }
        }

        public override FilterPluginType FilterPluginType
        {
            get
            {
                return default(FilterPluginType);
            }
        }

        public string DynamicEntriesDisplayName
        {
            get
            {
                return "FORMATS";
            }
        }

        #endregion Public properties

        #region Public events

        public event NotifyCollectionChangedEventHandler EntriesChanged;

        public event NotifyCollectionChangedEventHandler ActiveEntriesChanged;

        #endregion Public events

        #region Constructors

        public ByTypeItemsFilterBase(ByTypeItemsFiltersGroup group, IDispatcherService dispatcher, IItemTypeSystem itemTypeSystem, string displayName, double orderingPriority)
            : base(group)
        {
            mDispatcher = dispatcher;
            DisplayName = displayName;
            mTypeSystem = itemTypeSystem;
            OrderingPriority = orderingPriority;

            mExtensionEntiryMap = new Dictionary<string, IDynamicFilterPluginEntry>(StringComparer.OrdinalIgnoreCase);
            mAllExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            mActiveExtensions = ImmutableHashSet<string>.Empty;

            // The sets are still empty here, so the filter matches no item until Initialize fills
            // them.
            UpdateCachedFilter();
        }

        protected abstract IEnumerable<string> GetExtensions();

        #endregion Constructors

        public bool IsSubfilterOf(IDynamicItemsFilterPlugin dynamicFilter)
        {
            return false;
        }

        /// <summary>
        /// Duplicate extensions are skipped. If GetExtensions throws partway, the entries already
        /// added stay and the error is logged. The active set and filter are then rebuilt from
        /// whatever was collected.
        /// </summary>
        public void Initialize()
        {
            try
            {
                foreach (var extension in GetExtensions())
                {
                    if (!mExtensionEntiryMap.ContainsKey(extension))
                    {
                        var e = new DynamicFilterEntry(this, extension);
                        mExtensionEntiryMap.Add(e.Extension, e);
                        mAllExtensions.Add(extension);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while initializing extensions for filter {0}", DisplayName);
            }

            // Every known extension starts active.
            mActiveExtensions = ImmutableHashSet.CreateRange(StringComparer.OrdinalIgnoreCase, mAllExtensions);
            UpdateCachedFilter();

            mTypeSystem.ItemTypeExtensionsChanged += OnItemTypeSystemExtensionsChangedEventHandler;
        }

        /// <summary>
        /// Clears inversion and activates every entry, including invalid ones, before activating
        /// the filter itself.
        /// </summary>
        public override void Reset()
        {
            IsInverted = false;

            foreach (var e in DynamicEntries)
            {
                e.Activate();
            }

            Activate();
        }

        public override void AttachToContainer(IItemsContainer container)
        {
            // Disposes any earlier tracker first, so at most one tracker feeds this filter.
            DetachFromContainer();
            var state = new ItemsContainerSettionState(mAllExtensions);
            mContainerTracker = new ItemsContainerTracker<ContainerChange>(mDispatcher, container, ProcessItemsOnBackground, UpdateOnMainThread, true, true, state);
        }

        /// <summary>
        /// Zeroes the total and each entry's count and validity, but leaves their active state
        /// alone.
        /// </summary>
        public override void DetachFromContainer()
        {
            ItemsCount = 0;
            if (mContainerTracker != null)
            {
                mContainerTracker.Dispose();
                mContainerTracker = null;
            }

            foreach (DynamicFilterEntry e in mExtensionEntiryMap.Values)
            {
                e.Invalidate();
            }
        }

        public void ActivateAllEntries()
        {
            // Entries with no items are left inactive.
            ActivateEntries(DynamicEntries.Where(e => e.IsValid).Cast<DynamicFilterEntry>());
        }

        /// <summary>
        /// Deactivates everything, then activates the one entry, so a Remove event and then an Add
        /// event fire even if that entry was already the only active one.
        /// </summary>
        public void ActivateSingleEntry(IDynamicFilterPluginEntry entryToActivate)
        {
            DeactivateEntries(DynamicEntries.Cast<DynamicFilterEntry>());
            ActivateEntries(new[] { (DynamicFilterEntry)entryToActivate });
        }

        /// <summary>
        /// Runs on the tracker's background pass. It only reads the state snapshot and fills a
        /// fresh ContainerChange, which UpdateOnMainThread later applies.
        /// </summary>
        private void ProcessItemsOnBackground(ItemsContainerTrackerContext<ContainerChange> ctx)
        {
            var change = new ContainerChange();
            var state = (ItemsContainerSettionState)ctx.State;
            var allExtensions = state.AllExtensions;

            // Handle extension changing events
            var changingEventArgs = ctx.ItemsChangingEventArgs;
            // The changing event arrives before the rename, while the item still has its old
            // extension, so a tracked old extension is counted as one removal.
            if (changingEventArgs != null && changingEventArgs.PropertyName == "Extension")
            {
                var item = changingEventArgs.Object;
                if (allExtensions.Contains(item.Extension.Value))
                {
                    ItemsRemoved(change, new[] { item.Extension.Value });
                    state.HasProcessedExtensionChangingEvent = true;
                }
            }

            var changeEventArgs = ctx.ItemsChangedEventArgs;
            // Handled for every rename, so a rename from an untracked extension into a tracked
            // one is counted too.
            if (changeEventArgs != null && changeEventArgs.PropertyName == "Extension")
            {
                // Marks the change for filtering so the main-thread update runs even when the net
                // count is zero.
                state.HasProcessedExtensionChangingEvent = false;
                change.ItemsAvailableForFiltering = true;
                var item = changeEventArgs.Object;
                if (allExtensions.Contains(item.Extension.Value))
                {
                    ItemsAdded(change, new[] { item.Extension.Value });
                }
                else
                {
                    // The new extension is not tracked. Any removal was already counted by the
                    // changing event, so nothing more is subtracted here.
                }
            }

            // Handle removing or adding new items
            if (ctx.Action.HasValue)
            {
                // Keeps only tracked items and lowercases their extensions. When none remain, the
                // whole update is cancelled, including any rename deltas gathered above.
                var items = ctx.Items.Where(i => allExtensions.Contains(i.Extension.Value)).Select(i => i.Extension.Value.ToLower()).ToArray();
                if (!items.Any())
                {
                    ctx.CancelUpdate = true;
                    return;
                }

                // Actions other than Add and Remove add no delta.
                if (ctx.Action == NotifyCollectionChangedAction.Add)
                {
                    ItemsAdded(change, items);
                }
                else if (ctx.Action == NotifyCollectionChangedAction.Remove)
                {
                    ItemsRemoved(change, items);
                }
            }

            // An update with no net change and no rename is dropped, e.g. an Add of three tracked
            // items gives ItemsCount 3 and goes through.
            ctx.CancelUpdate = change.ItemsCount == 0 && !change.ItemsAvailableForFiltering;
            ctx.Result = change;
        }

        /// <summary>
        /// Each extension in the array counts as one item, e.g. ["jpg","jpg","png"] gives
        /// ItemsCount +3, jpg +2, png +1.
        /// </summary>
        private void ItemsAdded(ContainerChange change, string[] extensions)
        {
            foreach (var extension in extensions)
            {
                change.ItemsCount++;
                ContainerChangeExtensionData data = null;
                if (!change.Extensions.TryGetValue(extension, out data))
                {
                    data = new ContainerChangeExtensionData(extension);
                    change.Extensions.Add(extension, data);
                }

                data.ItemsCountDelta++;
            }
        }

        /// <summary>
        /// Mirror of ItemsAdded: each extension counts as one removed item.
        /// </summary>
        private void ItemsRemoved(ContainerChange change, string[] extensions)
        {
            foreach (var extension in extensions)
            {
                change.ItemsCount--;
                ContainerChangeExtensionData data = null;
                if (!change.Extensions.TryGetValue(extension, out data))
                {
                    data = new ContainerChangeExtensionData(extension);
                    change.Extensions.Add(extension, data);
                }

                data.ItemsCountDelta--;
            }
        }

        /// <summary>
        /// Applies a background result on the dispatcher. When the total reaches zero, every entry
        /// is invalidated. Otherwise only entries named in the change get their delta, and they
        /// stay valid while their count is positive; the rest keep their counts.
        /// </summary>
        private void UpdateOnMainThread(ItemsContainerTrackerContext<ContainerChange> ctx)
        {
            var change = ctx.Result;

            ItemsCount += change.ItemsCount;

            if (ItemsCount == 0)
            {
                foreach (DynamicFilterEntry e in mExtensionEntiryMap.Values)
                {
                    e.Invalidate();
                }
            }
            else
            {
                foreach (DynamicFilterEntry e in mExtensionEntiryMap.Values)
                {
                    ContainerChangeExtensionData data = null;
                    if (change.Extensions.TryGetValue(e.Extension, out data))
                    {
                        e.ItemsCount += data.ItemsCountDelta;
                        // E.g. a count of 1 with a delta of -1 becomes 0, so the entry turns
                        // invalid.
                        e.IsValid = e.ItemsCount > 0;
                    }
                }
            }

            if (change.ItemsAvailableForFiltering)
            {
                OnItemsAvailableForFiltering();
            }
        }

        /// <summary>
        /// Adds each extension not yet active. Only when at least one was new are all passed
        /// entries marked active, the filter rebuilt and Add raised, listing just the newly added
        /// entries. The sequence is enumerated twice, so a lazy query passed in is evaluated twice.
        /// </summary>
        private void ActivateEntries(IEnumerable<DynamicFilterEntry> entries)
        {
            var activatedEntries = new List<DynamicFilterEntry>();

            foreach (var e in entries)
            {
                if (!mActiveExtensions.Contains(e.Extension))
                {
                    mActiveExtensions = mActiveExtensions.Add(e.Extension);
                    activatedEntries.Add(e);
                }
            }

            if (activatedEntries.Any())
            {
                foreach (var e in entries)
                {
                    e.IsActive = true;
                }

                UpdateCachedFilter();
                RaiseActiveEntriesChanged(NotifyCollectionChangedAction.Add, activatedEntries);
            }
        }

        /// <summary>
        /// Removes each active extension and clears that entry's IsActive. The filter is rebuilt
        /// and Remove raised only when something was removed.
        /// </summary>
        private void DeactivateEntries(IEnumerable<DynamicFilterEntry> entries)
        {
            var deactivatedEntries = new List<DynamicFilterEntry>();

            foreach (var e in entries)
            {
                if (mActiveExtensions.Contains(e.Extension))
                {
                    mActiveExtensions = mActiveExtensions.Remove(e.Extension);
                    deactivatedEntries.Add(e);
                    e.IsActive = false;
                }
            }

            if (deactivatedEntries.Any())
            {
                UpdateCachedFilter();
                ActiveEntriesChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, deactivatedEntries));
            }
        }

        public override ItemsFilter CreateFilter()
        {
            // The same instance is returned until the next UpdateCachedFilter.
            return mCachedFilter;
        }

        private void UpdateCachedFilter()
        {
            // Copies the field into a local so the filter keeps this set even after later
            // activations replace the field.
            var activeExtensions = mActiveExtensions;
            // The first predicate matches tracked, active extensions and the second any tracked
            // extension; IsInverted is read once here, at build time.
            mCachedFilter = new ItemsFilter(
                this,
                IsInverted,
                (item, filter) => TargetsItemCore(item) && activeExtensions.Contains(item.Extension.Value),
                (item, filter) => TargetsItemCore(item));
        }

        protected override bool TargetsItemCore(IBaseItem item)
        {
            // Case-insensitive lookup in the live set of all known extensions.
            return mAllExtensions.Contains(item.Extension.Value);
        }

        private void RaiseEntriesChanged(NotifyCollectionChangedAction action, List<DynamicFilterEntry> entries)
        {
            var handler = EntriesChanged;
            if (handler != null)
                handler(this, new NotifyCollectionChangedEventArgs(action, entries));
        }

        private void RaiseActiveEntriesChanged(NotifyCollectionChangedAction action, List<DynamicFilterEntry> entries)
        {
            var handler = ActiveEntriesChanged;
            if (handler != null)
                handler(this, new NotifyCollectionChangedEventArgs(action, entries));
        }

        /// <summary>
        /// Re-reads this type's extensions and diffs them against the entries. Entries whose
        /// extension disappeared are deactivated, invalidated and removed, and new extensions get
        /// active entries. The removals are raised before the additions. The tracker snapshot is
        /// not updated.
        /// </summary>
        private void OnItemTypeSystemExtensionsChangedEventHandler(object sender, SingleValueEventArgs<ItemTypeID> e)
        {
            if (e.Value == this.ItemTypeID)
            {
                var extensions = new HashSet<string>(GetExtensions(), StringComparer.OrdinalIgnoreCase);

                var entriesToRemove = new List<DynamicFilterEntry>();
                foreach (var gvi in mExtensionEntiryMap.Values.ToArray())
                {
                    var entry = (DynamicFilterEntry)gvi;
                    if (!extensions.Contains(entry.Extension))
                    {
                        // Deactivate already drops the extension from the active set, rebuilds the
                        // filter and raises ActiveEntriesChanged for this one entry when it was
                        // active.
                        entry.Deactivate();
                        entry.IsValid = false;
                        mExtensionEntiryMap.Remove(entry.Extension);
                        mAllExtensions.Remove(entry.Extension);
                        mActiveExtensions = mActiveExtensions.Remove(entry.Extension);
                        entriesToRemove.Add(entry);
                    }

                    // After the loop, only extensions without an entry remain in the set.
                    extensions.Remove(entry.Extension);
                }

                if (entriesToRemove.Any())
                {
                    UpdateCachedFilter();
                    RaiseEntriesChanged(NotifyCollectionChangedAction.Remove, entriesToRemove);
                    RaiseActiveEntriesChanged(NotifyCollectionChangedAction.Remove, entriesToRemove);
                }

                if (extensions.Any())
                {
                    var entriesToAdd = new List<DynamicFilterEntry>();
                    foreach (var extension in extensions)
                    {
                        // New entries are active and valid with a count of zero until the tracker
                        // reports items for them.
                        var entry = new DynamicFilterEntry(this, extension);
                        mExtensionEntiryMap.Add(entry.Extension, entry);
                        mAllExtensions.Add(extension);
                        mActiveExtensions = mActiveExtensions.Add(extension);
                        entriesToAdd.Add(entry);
                    }

                    UpdateCachedFilter();
                    RaiseEntriesChanged(NotifyCollectionChangedAction.Add, entriesToAdd);
                    RaiseActiveEntriesChanged(NotifyCollectionChangedAction.Add, entriesToAdd);
                }
            }
        }
    }
}
