/*
 * Base for dynamic filters whose entries are built from the items of an attached container: one
 * entry per distinct key read from each item's FileFormatData, counting how many items carry it.
 * Container add, remove and property-change events are turned into scans that run on a
 * single-threaded worker scheduler. Those scans produce per-entry count deltas, which are posted
 * to the dispatcher and applied there to the visible entries, raising EntriesChanged. Activating
 * entries fills a set of active values that drives item matching through the subclass's
 * PassesFilter. AttachToContainer must be called before any counting happens, and
 * DetachFromContainer cancels pending work and empties everything.
 */
using Connecter.Model.BusinessObjects;
using Connecter.Model.ItemsFilters.ByTypeFilters;
using Connecter.Services;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Model.ItemsFilters
{
    /// <summary>
    /// Base class for the dynamic filters that lives in the common group of filters.
    /// The entries of those filters are dependent from other constraints and are dynamically
    /// created or deleted when the constraints are applied or removed.
    /// </summary>
    internal abstract class SubfilterItemsFilterBase : ItemsFilterPluginBase, IDynamicItemsFilterPlugin
    {
        /// <summary>
        /// Guards mContainer and mTokenSource, which are read by scans started from event handlers
        /// on other threads.
        /// </summary>
        private readonly object mLock = new object();
        private readonly IDispatcherService mDispatcher;
        /// <summary>
        /// Every entry ever created for the current attachment, touched only inside worker tasks.
        /// Entries stay here after their count drops to zero, so a returning value reuses the same
        /// object.
        /// </summary>
        private readonly List<DynamicFilterEntry> mEntriesCache;
        /// <summary>
        /// Entries currently exposed through DynamicEntries, keyed by ID ignoring case. This map is
        /// changed on the dispatcher when results are applied.
        /// </summary>
        private readonly Dictionary<string, DynamicFilterEntry> mEntires;
        /// <summary>
        /// Values of the active entries, compared ignoring case. It is read live by TargetsItemCore
        /// and copied by CreateFilter.
        /// </summary>
        private readonly HashSet<string> mActiveEntryValues;
        /// <summary>
        /// The entry ID each counted item's format data was counted under, so an item whose value
        /// changes, or that is removed, leaves that entry; read and written on the worker thread.
        /// </summary>
        private readonly Dictionary<FileFormatData, string> mCountedEntryIDs;

        /// <summary>
        /// Created on each attach and cancelled on detach, so scans and posts from a previous
        /// attachment stop.
        /// </summary>
        private CancellationTokenSource mTokenSource;
        private readonly TaskFactory mFilterUpdatesTaskFactory;
        private IItemsContainer mContainer;

       /// <summary>
       /// Gets the name of the property that this filter depends on.
       /// </summary>
        protected abstract string PropertyName { get; }

        #region Public properties

        public bool IsSubfilter => true;

        public virtual string DynamicEntriesDisplayName => string.Empty;

        /// <summary>
        /// Returns true if the current filter instance is a subfilter of <paramref name="dynamicFilter"/>
        /// </summary>
        /// <param name="dynamicFilter"></param>
        /// <returns></returns>
        public bool IsSubfilterOf(IDynamicItemsFilterPlugin dynamicFilter)
        {
            // The by-type filter of the Model type is ModelItemsFilter.
            if (dynamicFilter is ModelItemsFilter)
            {
                return true;
            }
            return false;
        }

        #endregion

        public override FilterPluginType FilterPluginType => FilterPluginType.Dynamic;

        /// <summary>
        /// A live view over the visible entries, not a copy.
        /// </summary>
        public IEnumerable<IDynamicFilterPluginEntry> DynamicEntries => mEntires.Values;

        protected SubfilterItemsFilterBase(ModelItemsSubfilterFiltersGroup group, IDispatcherService dispatcher, string id)
            : base(group, id)
        {
            mDispatcher = dispatcher;
            mEntriesCache = new List<DynamicFilterEntry>();
            mEntires = new Dictionary<string, DynamicFilterEntry>(StringComparer.OrdinalIgnoreCase);
            // The scheduler runs worker tasks one at a time. This is why mEntriesCache and
            // mCountedEntryIDs need no lock.
            mFilterUpdatesTaskFactory = new TaskFactory(new System.Threading.Tasks.Schedulers.LimitedConcurrencyLevelTaskScheduler(1));
            mActiveEntryValues = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            mCountedEntryIDs = new Dictionary<FileFormatData, string>();
        }

        /// <summary>
        /// Each entry's Deactivate goes through DeactivateEntry, so the filter itself deactivates
        /// once the last active value is removed.
        /// </summary>
        public override void Reset()
        {
            IsInverted = false;
            foreach (var entry in DynamicEntries)
            {
                entry.Deactivate();
            }
        }

        public override void AttachToContainer(IItemsContainer container)
        {
            lock (mLock)
            {
                // Detaching first drops the old handlers, cancels its work and empties the
                // entries, so attaching again rebuilds from scratch. Monitor locks are re-entrant,
                // so this nested lock is allowed.
                DetachFromContainer();
                if (container != null)
                {
                    mContainer = container;
                    mTokenSource = new CancellationTokenSource();
                    mContainer.CollectionChanged += OnContainerChangedEventHandler;
                    mContainer.FileFormatDataChanged += OnFileDescriptionChangedEventHandler;

                    // Snapshots the container under the lock, keeping only format data the
                    // subclass handles, before the scan runs on the worker.
                    var fileInfos = mContainer
                        .Select(r => r.Result.FileFormatData)
                        .Where(FilterFormatData)
                        .ToList();

                    AddEntriesForAsync(mContainer, fileInfos);
                }
            }
        }

        public override void DetachFromContainer()
        {
            lock (mLock)
            {
                if (mContainer != null)
                {
                    mContainer.CollectionChanged -= OnContainerChangedEventHandler;
                    mContainer.FileFormatDataChanged -= OnFileDescriptionChangedEventHandler;
                    // Cancelling stops queued or running scans that captured this token.
                    mTokenSource.Cancel();
                    mTokenSource = null;
                    mContainer = null;
                    Deactivate();
                    var processedEntries = new List<DynamicFilterEntry>(mEntires.Values.Count);
                    foreach (var processedEntry in mEntires.Values)
                    {
                        // Counts are zeroed before the Remove notification so listeners see
                        // emptied entries.
                        processedEntry.ItemsCount = 0;
                        processedEntries.Add(processedEntry);
                    }
                    mEntires.Clear();
                    // Queued on the same single-threaded scheduler, so the clearing runs after
                    // scans already queued and never alongside one.
                    mFilterUpdatesTaskFactory.StartNew(() => { mEntriesCache.Clear(); mCountedEntryIDs.Clear(); });
                    mActiveEntryValues.Clear();
                    OnEntriesChanged(NotifyCollectionChangedAction.Remove, processedEntries);
                    // A Reset with no items tells listeners the whole active selection is gone.
                    OnActiveEntriesChanged(NotifyCollectionChangedAction.Reset, null);
                }
            }
        }

        /// <summary>
        /// Activates all children entries
        /// </summary>
        public void ActivateAllEntries()
        {
            // Collects every inactive, valid entry and records its value. The filter is then
            // activated once, the flags are set through the internal setter, and a single Add
            // event covers all of them rather than one event per entry.
            var entriesToActivate = new List<DynamicFilterEntry>();
            foreach (DynamicFilterEntry entryToActivate in DynamicEntries.Where(e => !e.IsActive && e.IsValid))
            {
                mActiveEntryValues.Add(entryToActivate.Value);
                entriesToActivate.Add(entryToActivate);
            }
            if (entriesToActivate.Any())
            {
                if (!IsActive)
                {
                    Activate();
                }
                foreach (var entryToActivate in entriesToActivate)
                {
                    entryToActivate.IsActive = true;
                }
                OnActiveEntriesChanged(NotifyCollectionChangedAction.Add, entriesToActivate);
            }
        }

        /// <summary>
        /// Activates a single entry and deactivate all other entries
        /// </summary>
        /// <param name="entryToActivate">The entry to activate</param>
        public void ActivateSingleEntry(IDynamicFilterPluginEntry entryToActivate)
        {
            // Other active entries are dropped in bulk with one Remove event, bypassing
            // DeactivateEntry. This way the filter is not deactivated while the set is briefly
            // empty. The target is then activated normally if it was not already.
            var entriesToDeactivate = new List<DynamicFilterEntry>();
            foreach (DynamicFilterEntry activeEntry in DynamicEntries.Where(e => e != entryToActivate && e.IsActive && e.IsValid))
            {
                mActiveEntryValues.Remove(activeEntry.Value);
                entriesToDeactivate.Add(activeEntry);
            }
            if (entriesToDeactivate.Any())
            {
                foreach (var entry in entriesToDeactivate)
                {
                    entry.IsActive = false;
                }
                OnActiveEntriesChanged(NotifyCollectionChangedAction.Remove, entriesToDeactivate);
            }
            if (!entryToActivate.IsActive)
            {
                entryToActivate.Activate();
            }
        }
        /// <summary>
        /// Called back from DynamicFilterEntry.Activate: records the value, activates the filter if
        /// needed, and reports the single entry.
        /// </summary>
        internal void ActivateEntry(DynamicFilterEntry entry)
        {
            mActiveEntryValues.Add(entry.Value);
            if (!IsActive)
            {
                Activate();
            }
            OnActiveEntriesChangedWithSingleEntry(NotifyCollectionChangedAction.Add, entry);
        }
        internal void DeactivateEntry(DynamicFilterEntry entry)
        {
            mActiveEntryValues.Remove(entry.Value);
            // Removing the last active value deactivates the filter itself.
            if (mActiveEntryValues.Count == 0)
            {
                Deactivate();
            }
            OnActiveEntriesChangedWithSingleEntry(NotifyCollectionChangedAction.Remove, entry);
        }

        public event NotifyCollectionChangedEventHandler EntriesChanged;

        public event NotifyCollectionChangedEventHandler ActiveEntriesChanged;

        public override ItemsFilter CreateFilter()
        {
            // Copies the active values so the returned ItemsFilter keeps the selection as it is
            // now, even if entries change later.
            var activeEntries = new HashSet<string>(mActiveEntryValues, StringComparer.OrdinalIgnoreCase);
            return new ItemsFilter(this, IsInverted,
                (item, filter) => PassesFilter(activeEntries, item),
                (item, filter) => TargetsItem(item));
        }

        protected override bool TargetsItemCore(IBaseItem item)
        {
            return PassesFilter(mActiveEntryValues, item);
        }

        /// <summary>
        /// Checks if an item passes the filter given the set of active entries
        /// </summary>
        /// <param name="activeEntries">The active entries</param>
        /// <param name="item">The item to check</param>
        /// <returns></returns>
        private bool PassesFilter(IEnumerable<string> activeEntries, IBaseItem item)
        {
            // With no active entries no item passes, and items outside the subclass's target types
            // never do.
            return TargetsItem(item) && TargetsFileFormatData(item.FileFormatData) &&
                   activeEntries.Any() && PassesFilter(activeEntries, item.FileFormatData);
        }

        #region Containers

        /// <summary>
        /// Skips format data that is null or empty by the IsNullOrEmpty extension, and types the
        /// subclass does not handle.
        /// </summary>
        private bool FilterFormatData(FileFormatData fileFormatData)
        {
            return !fileFormatData.IsNullOrEmpty() && TargetsFileFormatData(fileFormatData);
        }
        private void AddEntriesForAsync(IItemsContainer container, IEnumerable<FileFormatData> fileFormataDataList, Action whenDone = null)
        {
            var token = CancellationToken.None;
            lock (mLock)
            {
                // Calls from a container that is no longer attached are dropped, and the token is
                // read under the same lock so a concurrent detach cannot clear mTokenSource in
                // between.
                if (!ReferenceEquals(container, mContainer))
                {
                    return;
                }
                token = mTokenSource.Token;
            }

            mFilterUpdatesTaskFactory.StartNew(() =>
            {
                var newEntries = new Dictionary<DynamicFilterEntry, DynamicFilterEntryData>();
                foreach (var fileFormatData in fileFormataDataList)
                {
                    // Ends the scan as soon as the attachment is cancelled.
                    token.ThrowIfCancellationRequested();

                    string entryID = GetEntryID(fileFormatData);
                    if (!entryID.IsNullOrEmpty())
                    {
                        var isNewEntry = false;
                        // Linear, case-insensitive search by ID, matching the comparer of
                        // mEntires.
                        var entry = mEntriesCache.FirstOrDefault(f => string.Equals(f.ID, entryID, StringComparison.OrdinalIgnoreCase));
                        if (entry == null)
                        {
                            isNewEntry = true;
                            entry = CreateEntry(fileFormatData);
                            if (entry != null)
                            {
                                mEntriesCache.Add(entry);
                            }
                        }
                        DynamicFilterEntryData entryData = null;
                        // Deltas are merged per entry. For example, three items with "2022" and
                        // one with "2023" give two records with deltas 3 and 1, applied in one
                        // dispatcher call.
                        if (!newEntries.TryGetValue(entry, out entryData))
                        {
                            entryData = new DynamicFilterEntryData(entry, isNewEntry);
                            newEntries.Add(entry, entryData);
                        }
                        entryData.ItemsCountDelta++;
                        // Records the key each item was counted under, so a later removal
                        // decrements that same entry even after the item's value has changed.
                        mCountedEntryIDs[fileFormatData] = entryID;
                    }
                }
                if (!newEntries.Any())
                {
                    return;
                }
                // Results are applied on the dispatcher at idle priority, with the attachment's
                // token passed along.
                mDispatcher.BeginInvoke(() => ProcessAddResults(whenDone, newEntries.Values),
                    token, System.Windows.Threading.DispatcherPriority.SystemIdle);
            }, token);
        }
        /// <summary>
        /// Applies positive deltas on the dispatcher, then runs whenDone. Because the scan returns
        /// early when it counts nothing, whenDone runs only if something was counted.
        /// </summary>
        private void ProcessAddResults(Action whenDone, IEnumerable<DynamicFilterEntryData> newEntriesData)
        {
            var newEntries = new List<DynamicFilterEntry>();
            DynamicFilterEntry newEntry;
            foreach (var newEntryData in newEntriesData)
            {
                newEntry = newEntryData.Entry;
                newEntry.ItemsCount += newEntryData.ItemsCountDelta;
                // An entry is published if it was just created, or if it came from the cache after
                // ProcessRemoveResults had unpublished it when its count reached zero.
                if (newEntryData.IsNewEntry || !mEntires.ContainsKey(newEntry.ID))
                {
                    newEntries.Add(newEntry);
                    mEntires.Add(newEntry.ID, newEntry);
                }
            }
            if (newEntries.Any())
            {
                OnEntriesChanged(NotifyCollectionChangedAction.Add, newEntries);
            }
            if (whenDone != null)
            {
                whenDone();
            }
        }
        private void RemoveEntriesForAsync(IItemsContainer container, IEnumerable<FileFormatData> fileFormataDataList)
        {
            var token = CancellationToken.None;
            lock (mLock)
            {
                if (!ReferenceEquals(container, mContainer))
                {
                    return;
                }
                token = mTokenSource.Token;
            }
            mFilterUpdatesTaskFactory.StartNew(() =>
            {
                var entriesToRemove = new Dictionary<DynamicFilterEntry, DynamicFilterEntryData>();
                foreach (var fileFormatData in fileFormataDataList)
                {
                    token.ThrowIfCancellationRequested();

                    // The item leaves the entry it was counted under, even when its value has
                    // changed since; an item that was never counted changes nothing.
                    string entryID;
                    if (!mCountedEntryIDs.TryGetValue(fileFormatData, out entryID))
                    {
                        continue;
                    }
                    // Forgetting the record makes a repeated removal of the same format data
                    // change nothing.
                    mCountedEntryIDs.Remove(fileFormatData);
                    var entry = mEntriesCache.FirstOrDefault(f => string.Equals(f.ID, entryID, StringComparison.OrdinalIgnoreCase));
                    if (entry != null)
                    {
                        DynamicFilterEntryData entryData = null;
                        if (!entriesToRemove.TryGetValue(entry, out entryData))
                        {
                            entryData = new DynamicFilterEntryData(entry, false);
                            entriesToRemove.Add(entry, entryData);
                        }
                        entryData.ItemsCountDelta--;
                    }
                }
                if (!entriesToRemove.Any() || entriesToRemove.All(e => e.Value.ItemsCountDelta == 0))
                {
                    return;
                }
                mDispatcher.BeginInvoke(() => ProcessRemoveResults(entriesToRemove.Values),
                    token, System.Windows.Threading.DispatcherPriority.SystemIdle);

            }, token).OnError(ex =>
            {
                sybelio.Diagnostics.Log.Error(ex, "Error while processing file info");
            }, TaskScheduler.Default);
        }
        /// <summary>
        /// Applies negative deltas on the dispatcher. An entry that reaches zero is deactivated,
        /// unpublished and reported as removed, but it stays in mEntriesCache.
        /// </summary>
        private void ProcessRemoveResults(IEnumerable<DynamicFilterEntryData> entries)
        {
            var entriesToRemove = new List<DynamicFilterEntry>();
            DynamicFilterEntry entry;
            foreach (var entryData in entries)
            {
                entry = entryData.Entry;
                entry.ItemsCount += entryData.ItemsCountDelta;
                if (entry.ItemsCount == 0)
                {
                    // Goes through DeactivateEntry, which removes its value and may deactivate the
                    // whole filter.
                    entry.Deactivate();
                    mEntires.Remove(entry.ID);
                    entriesToRemove.Add(entry);
                }
            }
            if (entriesToRemove.Any())
            {
                OnEntriesChanged(NotifyCollectionChangedAction.Remove, entriesToRemove);
            }
        }
        #endregion
        #region Events handlers
        private void OnEntriesChanged(NotifyCollectionChangedAction action, System.Collections.IList entries)
        {
            EntriesChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(action, entries));
        }

        private void OnActiveEntriesChanged(NotifyCollectionChangedAction action, System.Collections.IList entries)
        {
            ActiveEntriesChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(action, entries));
        }
        private void OnActiveEntriesChangedWithSingleEntry(NotifyCollectionChangedAction action, IDynamicFilterPluginEntry entry)
        {
            ActiveEntriesChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(action, entry));
        }
        #endregion
        #region Containers event handlers

        private void OnFileDescriptionChangedEventHandler(object sender, ObjectChangeEventArgs<FileFormatData> e)
        {
            // Only a change to the property this filter groups by is handled; the item leaves the
            // entry of its old value, then counts as one more for its new value.
            if (e.PropertyName == PropertyName)
            {
                var fileFormatData = e.Object;
                var container = (IItemsContainer)sender;
                // The remove is queued before the add on the single-threaded scheduler, so the old
                // count is taken away first. For example, with 2023 to 2024, the item leaves
                // "2023" and then counts toward "2024".
                RemoveEntriesForAsync(container, new[] { fileFormatData });
                if (FilterFormatData(fileFormatData))
                {
                    // After the new count is applied, OnItemsAvailableForFiltering is called only
                    // while the filter is active.
                    AddEntriesForAsync(container, new[] { e.Object }, () =>
                    {
                        if (IsActive)
                        {
                            OnItemsAvailableForFiltering();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Only Add and Remove actions are handled; Replace, Move and Reset change no counts. The
        /// queries are lazy and are enumerated later inside the worker task.
        /// </summary>
        private void OnContainerChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                var addedEntries = e.NewItems.Cast<SupplyResult<IBaseItem>>()
                                        .Select(r => r.Result.FileFormatData).Where(FilterFormatData);
                AddEntriesForAsync((IItemsContainer) sender, addedEntries);
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                var removedEntries = e.OldItems.Cast<SupplyResult<IBaseItem>>()
                                        .Select(r => r.Result.FileFormatData).Where(FilterFormatData);
                RemoveEntriesForAsync((IItemsContainer) sender, removedEntries);
            }
        }
        #endregion

        /// <summary>
        /// Checks if the given item is a valid item to check
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected abstract bool TargetsItem(IBaseItem item);

        /// <summary>
        /// Checks if the given file format data is a valid candidate for filtering
        /// </summary>
        /// <param name="fileFormatData"></param>
        /// <returns></returns>
        protected abstract bool TargetsFileFormatData(FileFormatData fileFormatData);

        /// <summary>
        /// Checks if an item passes the filter given the set of active entries
        /// </summary>
        /// <param name="activeEntries">The active entries</param>
        /// <param name="fileFormatData">The item file format data</param>
        /// <returns></returns>
        protected abstract bool PassesFilter(IEnumerable<string> activeEntries, FileFormatData fileFormatData);

        /// <summary>
        /// Get the entry ID for the supplied FileFormatData
        /// </summary>
        /// <param name="fileFormatData"></param>
        /// <returns></returns>
        protected abstract string GetEntryID(FileFormatData fileFormatData);

        /// <summary>
        /// Creates the dynamic filter entry
        /// </summary>
        /// <param name="fileFormatData"></param>
        /// <returns></returns>
        protected abstract DynamicFilterEntry CreateEntry(FileFormatData fileFormatData);

        /// <summary>
        /// One pending change for one entry, built on the worker and applied on the dispatcher.
        /// </summary>
        private class DynamicFilterEntryData
        {
            /// <summary>
            /// Positive when items were added, negative when removed.
            /// </summary>
            public int ItemsCountDelta;
            /// <summary>
            /// True when the scan created the entry, so it must be published even though it is not
            /// yet in mEntires.
            /// </summary>
            public bool IsNewEntry;
            public readonly DynamicFilterEntry Entry;

            public DynamicFilterEntryData(DynamicFilterEntry entry, bool isNewEntry)
            {
                Entry = entry;
                IsNewEntry = isNewEntry;
            }
        }
    }
}
