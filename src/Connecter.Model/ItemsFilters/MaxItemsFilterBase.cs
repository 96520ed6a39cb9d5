/*
 * Builds a list of filter entries from the format data of the items in one attached container. It
 * counts how many items fall under each entry, and the active entries decide which items pass.
 * Container events queue counting work on a single-worker task scheduler. The finished counts are
 * applied on the dispatcher, which adds entries to the visible set or hides them and raises
 * EntriesChanged. AttachToContainer subscribes to the container and counts its current items.
 * DetachFromContainer unsubscribes, cancels work still pending for the old container and clears
 * every entry. The live set of active entry values feeds TargetsItemCore, and CreateFilter takes a
 * copy of it.
 */
#region Using Directives

using sybelio;
using sybelio.Diagnostics;

using Connecter.Model.BusinessObjects;
using Connecter.Services;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Connecter.Model.ItemsFilters;

#endregion

namespace Connecter.Model.ItemsFilters
{
  internal abstract class MaxItemsFilterBase : ItemsFilterPluginBase, IDynamicItemsFilterPlugin
  {
    #region Private Members

    /// <summary>
    /// Guards mContainer and mTokenSource, so the async methods only take a token for the container
    /// that is still attached.
    /// </summary>
    private readonly Object mLock = new Object();
    private readonly IDispatcherService mDispatcher;
    /// <summary>
    /// Every entry created since the last detach, including entries whose count has dropped to
    /// zero. Only tasks on the single-worker scheduler touch it, so it needs no lock.
    /// </summary>
    private readonly List<DynamicFilterEntry> mEntriesCache;
    /// <summary>
    /// Visible entries, keyed by ID ignoring case. It changes only in dispatcher callbacks and in
    /// DetachFromContainer.
    /// </summary>
    private readonly Dictionary<String, DynamicFilterEntry> mEntires;
    /// <summary>
    /// Values of the active entries. The filter predicates test items against this set.
    /// </summary>
    private readonly HashSet<String> mActiveEntryValues;
    /// <summary>
    /// The entry ID each counted item's format data was counted under, so an item whose value
    /// changes, or that is removed, leaves that entry. Read and written only on the single-worker
    /// scheduler.
    /// </summary>
    private readonly Dictionary<FileFormatData, String> mCountedEntryIDs;

    /// <summary>
    /// One source per attachment. Cancelling it drops queued counting tasks and pending dispatcher
    /// callbacks that carry its token.
    /// </summary>
    private CancellationTokenSource mTokenSource;

    /// <summary>
    /// Runs counting tasks one at a time. This is what lets mEntriesCache and mCountedEntryIDs go
    /// without a lock.
    /// </summary>
    private readonly TaskFactory mFilterUpdatesTaskFactory;
    private IItemsContainer mContainer;

    #endregion


    #region Contructors

    protected MaxItemsFilterBase(MaxItemsFilterGroup group, IDispatcherService dispatcher)
      : base(group)
    {
      mDispatcher = dispatcher;
      mEntriesCache = new List<DynamicFilterEntry>();
      mEntires = new Dictionary<String, DynamicFilterEntry>(StringComparer.OrdinalIgnoreCase);
      mFilterUpdatesTaskFactory = new TaskFactory(new System.Threading.Tasks.Schedulers.LimitedConcurrencyLevelTaskScheduler(1));
      mActiveEntryValues = new HashSet<String>(StringComparer.OrdinalIgnoreCase);
      mCountedEntryIDs = new Dictionary<FileFormatData, String>();
    }

    #endregion


    #region Protected Abstract Properties

    protected abstract string PropertyName { get; }

    #endregion


    #region Protected Abstract Methods

    /// <summary>
    /// Called only after TargetsItem and TargetsFileFormatData have passed and activeEntries is
    /// known to be non-empty.
    /// </summary>
    protected abstract Boolean PassesFilter(IEnumerable<String> activeEntries, FileFormatData fileFormatData);
    /// <summary>
    /// A null or empty ID means the item is not counted under any entry.
    /// </summary>
    protected abstract String GetEntryID(FileFormatData fileFormatData);
    protected abstract DynamicFilterEntry CreateEntry(FileFormatData fileFormatData);

    protected abstract bool TargetsItem(IBaseItem item);

    protected abstract bool TargetsFileFormatData(FileFormatData fileFormatData);

    #endregion


    #region ItemsFilterPluginBase Overrides

    public override Boolean IsSavable
    {
      get { return false; }
    }

    public Boolean IsSubfilter
    {
      get { return true; }
    }

    /// <summary>
    /// DynamicEntries Display Name that Derived filter should override.
    /// </summary>
    public virtual string DynamicEntriesDisplayName
    {
      get { return String.Empty; }
    }

    public bool IsSubfilterOf(IDynamicItemsFilterPlugin dynamicFilter)
    {
      // Compares exact types, so a type derived from ModelItemsFilter does not count.
      return dynamicFilter.GetType() == typeof(ModelItemsFilter);
    }

    public override FilterPluginType FilterPluginType
    {
      get { return FilterPluginType.Runtime; }
    }

    public event NotifyCollectionChangedEventHandler EntriesChanged;

    public IEnumerable<IDynamicFilterPluginEntry> DynamicEntries
    {
      get { return mEntires.Values; }
    }

    public event NotifyCollectionChangedEventHandler ActiveEntriesChanged;

    /// <summary>
    /// Deactivates only the visible entries. Cached entries with a zero count are left as they are.
    /// </summary>
    public override void Reset()
    {
      IsInverted = false;

      foreach (IDynamicFilterPluginEntry entry in DynamicEntries)
      {
        entry.Deactivate();
      }
    }

    /// <summary>
    ///   Called when the filter is registered with a container.
    /// </summary>
    /// <param name="container">
    ///   The container the filter is being registered with.
    /// </param>
    public override void AttachToContainer(IItemsContainer container)
    {
      lock (mLock)
      {
        // Detaching first means that re-attaching, even to the same container, cancels the old
        // work and starts from empty entries. A null container therefore only detaches.
        DetachFromContainer();

        if (container == null)
        {
          return;
        }

        mContainer = container;
        mTokenSource = new CancellationTokenSource();
        mContainer.CollectionChanged += OnContainerChangedEventHandler;
        mContainer.FileFormatDataChanged += OnFileDescriptionChangedEventHandler;

        // ToList takes a snapshot now, so the worker enumerates a fixed list and not the live
        // container.
        IEnumerable<FileFormatData> fileFormataDataList =
          mContainer.Select(result => result.Result.FileFormatData).Where(FilterFormatData).ToList();

        AddEntriesForAsync(mContainer, fileFormataDataList);
      }
    }

    /// <summary>
    /// Called when the filter is unregistered with a container.
    /// </summary>
    public override void DetachFromContainer()
    {
      lock (mLock)
      {
        if (mContainer == null) return;

        {
          mContainer.CollectionChanged -= OnContainerChangedEventHandler;
          mContainer.FileFormatDataChanged -= OnFileDescriptionChangedEventHandler;
          // Cancelling before clearing stops queued tasks and callbacks for this container from
          // applying stale counts after the reset.
          mTokenSource.Cancel();
          mTokenSource = null;
          mContainer = null;

          Deactivate();

          List<DynamicFilterEntry> removedEntries = new List<DynamicFilterEntry>(mEntires.Values.Count);

          foreach (DynamicFilterEntry entry in mEntires.Values)
          {
            // Entries are reported as removed with a zero count.
            entry.ItemsCount = 0;
            removedEntries.Add(entry);
          }

          mEntires.Clear();
          // The cache and counted IDs are cleared by a task on the worker scheduler, because only
          // that scheduler touches them. The task has no token, so it runs even though the old
          // source was just cancelled.
          mFilterUpdatesTaskFactory.StartNew(() => { mEntriesCache.Clear(); mCountedEntryIDs.Clear(); });
          mActiveEntryValues.Clear();

          OnEntriesChanged(NotifyCollectionChangedAction.Remove, removedEntries);
          OnActiveEntriesChanged(NotifyCollectionChangedAction.Reset, null);
        }
      }
    }

    public void ActivateAllEntries()
    {
      List<DynamicFilterEntry> activatedEntries = new List<DynamicFilterEntry>();

      // Only inactive, valid entries are taken. They are flagged through IsActive, and one Add
      // event carries them all after the filter has been activated.
      foreach (DynamicFilterEntry entry in DynamicEntries.Where(e => e.IsActive == false && e.IsValid)
        .Cast<DynamicFilterEntry>())
      {
        mActiveEntryValues.Add(entry.Value);
        activatedEntries.Add(entry);
      }

      if (activatedEntries.Any())
      {
        if (IsActive == false)
        {
          Activate();
        }

        foreach (DynamicFilterEntry entry in activatedEntries)
        {
          entry.IsActive = true;
        }

        OnActiveEntriesChanged(NotifyCollectionChangedAction.Add, activatedEntries);
      }
    }

    /// <summary>
    /// Deactivates all entries and activates only the given entry.
    /// </summary>
    public void ActivateSingleEntry(IDynamicFilterPluginEntry entryToActivate)
    {
      var deactivatedEntries = new List<DynamicFilterEntry>();

      // The other active entries are removed from the value set directly, and the filter itself
      // stays active. If entryToActivate is already active, only the deactivation of the others
      // happens.
      foreach (var entry in DynamicEntries.Where(e => e != entryToActivate && e.IsActive && e.IsValid)
			  .Cast<DynamicFilterEntry>())
      {
        mActiveEntryValues.Remove(entry.Value);
        deactivatedEntries.Add(entry);
      }

      if (deactivatedEntries.Any())
      {
        foreach (DynamicFilterEntry entry in deactivatedEntries)
        {
          entry.IsActive = false;
        }

        OnActiveEntriesChanged(NotifyCollectionChangedAction.Remove, deactivatedEntries);
      }

      if (entryToActivate.IsActive == false)
      {
        entryToActivate.Activate();
      }
    }

    internal void ActivateEntry(DynamicFilterEntry entry)
    {
      // The first activated value also activates the filter.
      mActiveEntryValues.Add(entry.Value);

      if (IsActive == false)
      {
        Activate();
      }

      OnActiveEntriesChangedWithSingleEntry(NotifyCollectionChangedAction.Add, entry);
    }

    internal void DeactivateEntry(DynamicFilterEntry entry)
    {
      // The filter is deactivated only when the last value goes. For example, with two values
      // active, removing one leaves the filter active with a count of 1.
      mActiveEntryValues.Remove(entry.Value);

      if (mActiveEntryValues.Count == 0)
      {
        Deactivate();
      }

      OnActiveEntriesChangedWithSingleEntry(NotifyCollectionChangedAction.Remove, entry);
    }

    public override ItemsFilter CreateFilter()
    {
      // A copy of the values, so activating or deactivating entries later does not change a filter
      // that was already created.
      HashSet<string> activeEntries = new HashSet<String>(mActiveEntryValues, StringComparer.OrdinalIgnoreCase);
      return new ItemsFilter(this,
        IsInverted,
        (item, filter) => PassesFilter(activeEntries, item),
        (item, filter) => TargetsItem(item));
    }

    /// <summary>
    /// Uses the live set, unlike CreateFilter.
    /// </summary>
    protected override bool TargetsItemCore(IBaseItem item)
    {
      return PassesFilter(mActiveEntryValues, item);
    }

    #endregion

    #region Private Methods

    private Boolean PassesFilter(IEnumerable<String> activeEntries, IBaseItem item)
    {
      // An empty active set lets no item pass.
      return TargetsItem(item) &&
			         TargetsFileFormatData(item.FileFormatData) &&
             activeEntries.Any() &&
             PassesFilter(activeEntries, item.FileFormatData);
    }

    private Boolean FilterFormatData(FileFormatData fileFormatData)
    {
      return !fileFormatData.IsNullOrEmpty() && TargetsFileFormatData(fileFormatData);
    }

    private void AddEntriesForAsync(IItemsContainer container,
      IEnumerable<FileFormatData> fileFormataDataList,
      Action whenDone = null)
    {
      // The token is taken under the lock only if the container is still attached. Events from a
      // container that has since been detached or replaced are dropped.
      CancellationToken token = CancellationToken.None;
      DispatcherPriority prio = DispatcherPriority.SystemIdle;

      lock (mLock)
      {
        if (ReferenceEquals(container, mContainer) == false)
        {
          return;
        }

        token = mTokenSource.Token;
      }

      // Counting happens on the worker. newEntries gathers one delta per entry for the whole
      // batch.
      mFilterUpdatesTaskFactory.StartNew(() =>
      {
        Dictionary<DynamicFilterEntry, DynamicFilterEntryData> newEntries =
          new Dictionary<DynamicFilterEntry, DynamicFilterEntryData>();

        foreach (FileFormatData fileFormatData in fileFormataDataList)
        {
          token.ThrowIfCancellationRequested();

          string entryID = GetEntryID(fileFormatData);

          if (entryID.IsNullOrEmpty())
          {
            continue;
          }

          bool isNewEntry = false;
          // Linear search ignoring case, which matches the comparer of mEntires.
          DynamicFilterEntry entry = mEntriesCache.FirstOrDefault(f => String.Equals(f.ID, entryID, StringComparison.OrdinalIgnoreCase));
          if (entry == null)
          {
            isNewEntry = true;
            // CreateEntry may return null, and then the entry is not cached and the item is
            // skipped.
            entry = CreateEntry(fileFormatData);

            if (entry != null)
            {
              mEntriesCache.Add(entry);
            }
            else
            {
              continue;
            }
          }

          DynamicFilterEntryData data = null;
          if (newEntries.TryGetValue(entry, out data) == false)
          {
            data = new DynamicFilterEntryData(entry, isNewEntry);
            newEntries.Add(entry, data);
          }

          // For example, three items with ID "A", where "A" is not cached yet, give one record
          // with IsNewEntry true and a delta of 3.
          ++data.ItemsCountDelta;
          // Remembers the ID each item was counted under, so that removal later decrements the
          // same entry.
          mCountedEntryIDs[fileFormatData] = entryID;
        }

        // When no item produced an entry, nothing is dispatched and whenDone never runs.
        if (newEntries.Any() == false)
        {
          return;
        }

        // Runs at SystemIdle with the same token, so a detach before it runs cancels it.
        mDispatcher.BeginInvoke(() =>
          {
            ProcessAddResults(whenDone, newEntries.Values);
          }, token, prio);
      },
      token);
    }

    private void ProcessAddResults(Action whenDone, IEnumerable<DynamicFilterEntryData> newEntriesData)
    {
      var addedEntries = new List<DynamicFilterEntry>();

      foreach (DynamicFilterEntryData data in newEntriesData)
      {
        DynamicFilterEntry entry = data.Entry;
        // Adding to mEntires when the ID is missing covers brand-new entries as well as cached
        // entries that had dropped to zero and were hidden.
        entry.ItemsCount += data.ItemsCountDelta;

        if (mEntires.ContainsKey(entry.ID) == false)
        {
          addedEntries.Add(entry);
          mEntires.Add(entry.ID, entry);
        }
      }

      if (addedEntries.Any())
      {
        OnEntriesChanged(NotifyCollectionChangedAction.Add, addedEntries);
      }

      // Runs after the counts are applied and the Add event is raised.
      if (whenDone != null)
      {
        whenDone();
      }
    }

    private void RemoveEntriesForAsync(IItemsContainer container, IEnumerable<FileFormatData> fileFormataDataList)
    {
      CancellationToken token = CancellationToken.None;
      DispatcherPriority prio = DispatcherPriority.SystemIdle;

      lock (mLock)
      {
        if (ReferenceEquals(container, mContainer) == false)
        {
          return;
        }

        token = mTokenSource.Token;
      }

      mFilterUpdatesTaskFactory.StartNew(() =>
      {
        Dictionary<DynamicFilterEntry, DynamicFilterEntryData> entriesToRemove =
          new Dictionary<DynamicFilterEntry, DynamicFilterEntryData>();

        foreach (FileFormatData fileFormatData in fileFormataDataList)
        {
          token.ThrowIfCancellationRequested();

          // The item leaves the entry it was counted under, even when its value has changed since;
          // an item that was never counted changes nothing.
          string entryID;
          if (mCountedEntryIDs.TryGetValue(fileFormatData, out entryID) == false)
          {
            continue;
          }

          // Removing the record means a second removal of the same data changes nothing. For
          // example, data counted under "A" gives "A" a delta of -1 once.
          mCountedEntryIDs.Remove(fileFormatData);
          DynamicFilterEntry entry = mEntriesCache.FirstOrDefault(f => String.Equals(f.ID, entryID, StringComparison.OrdinalIgnoreCase));

          if (entry == null)
          {
            continue;
          }

          DynamicFilterEntryData data = null;
          if (entriesToRemove.TryGetValue(entry, out data) == false)
          {
            data = new DynamicFilterEntryData(entry, false);
            entriesToRemove.Add(entry, data);
          }

          --data.ItemsCountDelta;
        }

        // Nothing is dispatched when no item in the batch had been counted.
        if (!entriesToRemove.Any() || entriesToRemove.All(e => e.Value.ItemsCountDelta == 0))
        {
          return;
        }

        mDispatcher.BeginInvoke(() => { ProcessRemoveResults(entriesToRemove.Values); }, token, prio);
      },
        token).OnError(ex => { Log.Error(ex, "Error while processing file info"); });
    }

    private void ProcessRemoveResults(IEnumerable<DynamicFilterEntryData> entries)
    {
      var removedEntries = new List<DynamicFilterEntry>();

      foreach (DynamicFilterEntryData data in entries)
      {
        DynamicFilterEntry entry = data.Entry;
        // ItemsCountDelta is negative here, so this subtracts from the count.
        entry.ItemsCount += data.ItemsCountDelta;

        // An entry whose count drops to zero is deactivated and hidden. It stays in mEntriesCache,
        // so if a matching item is added later the same object is reused and added back.
        if (entry.ItemsCount == 0)
        {
          entry.Deactivate();
          mEntires.Remove(entry.ID);
          removedEntries.Add(entry);
        }
      }

      if (removedEntries.Any())
      {
        OnEntriesChanged(NotifyCollectionChangedAction.Remove, removedEntries);
      }
    }

    private void OnEntriesChanged(NotifyCollectionChangedAction action, System.Collections.IList entries)
    {
      // Copying the handler to a local means an unsubscribe between the null check and the call
      // cannot cause a null call.
      var handler = EntriesChanged;
      if (handler != null)
      {
        handler(this, new NotifyCollectionChangedEventArgs(action, entries));
      }
    }

    private void OnActiveEntriesChanged(NotifyCollectionChangedAction action, System.Collections.IList entries)
    {
      var handler = ActiveEntriesChanged;
      if (handler != null)
      {
        handler(this, new NotifyCollectionChangedEventArgs(action, entries));
      }
    }

    private void OnActiveEntriesChangedWithSingleEntry(NotifyCollectionChangedAction action, IDynamicFilterPluginEntry entry)
    {
      var handler = ActiveEntriesChanged;
      if (handler != null)
      {
        handler(this, new NotifyCollectionChangedEventArgs(action, entry));
      }
    }

    #endregion

    #region Event Handling

    private void OnFileDescriptionChangedEventHandler(object sender, ObjectChangeEventArgs<FileFormatData> e)
    {
      // Only a change to the property this filter is keyed on is handled. The item leaves the entry
      // of its old value, and on qualifying data the change is counted as an added item.
      if (e.PropertyName == PropertyName)
      {
        // Both calls queue tasks on the single-worker scheduler in this order, so the old count is
        // removed before the new one is added.
        RemoveEntriesForAsync((IItemsContainer)sender, new[] { e.Object });
      }

      if (e.PropertyName == PropertyName && FilterFormatData(e.Object))
      {
        IItemsContainer container = (IItemsContainer)sender;
        // The callback runs on the dispatcher only after the new count has been applied.
        AddEntriesForAsync(container, new[] { e.Object }, () =>
        {
          if (IsActive)
          {
            // Update filtering to apply after changes are applied
            OnItemsAvailableForFiltering();
          }
        });
      }
    }

    private void OnContainerChangedEventHandler(Object sender, NotifyCollectionChangedEventArgs e)
    {
      // Only Add and Remove are handled; other actions change no counts. The queries are deferred,
      // so they are enumerated on the worker when the counting task runs.
      if (e.Action == NotifyCollectionChangedAction.Add)
      {
        IEnumerable<FileFormatData> fileFormataDataList =
          (from SupplyResult<IBaseItem> result in e.NewItems select result.Result.FileFormatData).Where(FilterFormatData);

        AddEntriesForAsync((IItemsContainer)sender, fileFormataDataList);
      }
      else if (e.Action == NotifyCollectionChangedAction.Remove)
      {
        IEnumerable<FileFormatData> fileFormataDataList =
          (from SupplyResult<IBaseItem> result in e.OldItems select result.Result.FileFormatData).Where(FilterFormatData);

        RemoveEntriesForAsync((IItemsContainer)sender, fileFormataDataList);
      }
    }

    #endregion

    #region Nested Classes

    /// <summary>
    /// Holds the per-entry count change built up during one counting pass, before the dispatcher
    /// applies it.
    /// </summary>
    private class DynamicFilterEntryData
    {
      #region Public Members

      public Int32 ItemsCountDelta;
      public Boolean IsNewEntry;
      public readonly DynamicFilterEntry Entry;

      #endregion

      #region Constructors

      public DynamicFilterEntryData(DynamicFilterEntry entry, Boolean isNewEntry)
      {
        Entry = entry;
        IsNewEntry = isNewEntry;
      }

      #endregion
    }

    #endregion
  }
}
