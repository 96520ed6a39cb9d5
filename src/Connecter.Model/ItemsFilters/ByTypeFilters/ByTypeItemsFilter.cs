/*
 * Filters items by one item type and lets the user narrow that down to single file extensions,
 * each shown as a DynamicFilterEntry. Initialize builds one entry per extension of the type, makes
 * all of them active and subscribes to extension changes in the type system, so entries exist only
 * after it runs. AttachToContainer starts an ItemsContainerTracker with two callbacks:
 * ProcessItemsOnBackground turns each container notification into count deltas, and
 * UpdateOnMainThread applies them to the total and per-entry counts and validity. Activating or
 * deactivating entries edits mActiveExtensions and rebuilds the cached ItemsFilter that
 * CreateFilter hands out.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Connecter.Services;

namespace Connecter.Model.ItemsFilters.ByTypeFilters
{
    /// <summary>
    /// A dynamic filter plugin that is never a subfilter: IsSubfilter and IsSubfilterOf both return
    /// false.
    /// </summary>
    internal class ByTypeItemsFilter : ItemsFilterPluginBase, IDynamicItemsFilterPlugin
    {
        protected readonly IItemTypeSystem mTypeSystem;
        protected readonly IDispatcherService mDispatcher;

        /// <summary>
        /// Maps each tracked extension to its entry; its keys stay equal to mAllExtensions because
        /// Initialize and the extension-change handler add and remove both together.
        /// </summary>
        protected readonly Dictionary<FileExtension, IDynamicFilterPluginEntry> mExtensionEntiryMap;
        /// <summary>
        /// Every extension this filter targets; TargetsItemCore and the tracker state both read it.
        /// </summary>
        protected readonly HashSet<FileExtension> mAllExtensions;
        /// <summary>
        /// The subset of mAllExtensions that is switched on. Being immutable, a set captured by
        /// UpdateCachedFilter's lambda stays fixed; changes replace the field with a new set.
        /// </summary>
        protected ImmutableHashSet<FileExtension> mActiveExtensions;
        /// <summary>
        /// Rebuilt by UpdateCachedFilter after each change to mActiveExtensions; CreateFilter
        /// returns it as is.
        /// </summary>
        private ItemsFilter mCachedFilter;
        /// <summary>
        /// Null until AttachToContainer, and null again after DetachFromContainer.
        /// </summary>
        private ItemsContainerTracker<ContainerChange> mContainerTracker;

        internal ItemType ItemType
        {
            get;
            private set;
        }
        
        public IEnumerable<IDynamicFilterPluginEntry> DynamicEntries
        {
            get
            {
                // Dictionary.Values is a live view, so entries added or removed later show up
                // through it.
                return this.mExtensionEntiryMap.Values;
            }
        }

        public bool IsSubfilter
        {
            get
            {
                return false;
            }
        }

        public bool IsSubfilterOf(IDynamicItemsFilterPlugin dynamicFilter)
        {
            return false;
        }

        public override FilterPluginType FilterPluginType
        {
            get
            {
                return FilterPluginType.Dynamic;
            }
        }

        public string DynamicEntriesDisplayName
        {
            get
            {
                return "FORMATS";
            }
        }
        
        public override IconConfiguration IconConfiguration
        {
            get 
            {
                return this.ItemType.IconConfiguration;
            }
        }

        public override TooltipConfiguration TooltipConfiguration
        {
            get
            {
                // A new configuration is built on each read, with the type's plural display name
                // in the text.
                var config = new TooltipConfiguration() {Tooltip = string.Format("Filter {0}", ItemType.DisplayNamePlural)};

                return config;
            }
        }

        public event NotifyCollectionChangedEventHandler EntriesChanged;
        public event NotifyCollectionChangedEventHandler ActiveEntriesChanged;

        public ByTypeItemsFilter(ByTypeItemsFiltersGroup group, IDispatcherService dispatcher, IItemTypeSystem itemTypeSystem, ItemType itemType, double orderingPriority)
            : base(group, ByTypeFilterInfoProvider.GetIDByItemTypeID(itemType))
        {
            this.mDispatcher = dispatcher;
            this.mTypeSystem = itemTypeSystem;
            this.DisplayName = itemType.DisplayName;
            this.OrderingPriority = orderingPriority;
            this.mExtensionEntiryMap = new Dictionary<FileExtension, IDynamicFilterPluginEntry>();
            this.mAllExtensions = new HashSet<FileExtension>();
            this.mActiveExtensions = ImmutableHashSet<FileExtension>.Empty;
            
            this.ItemType = itemType;

            // Built from the still-empty active set; extensions and entries appear only once
            // Initialize runs.
            this.UpdateCachedFilter();
        }

        public void Initialize()
        {
            // Extensions already in the map are skipped, so a repeated extension or a second call
            // adds no duplicate entry. If enumeration fails partway, the error is logged and the
            // entries added before it are kept.
            try
            {
                foreach (FileExtension extension in this.ItemType.AllExtensions)
                {
                    if (!this.mExtensionEntiryMap.ContainsKey(extension))
                    {
                        DynamicFilterEntry entry = new DynamicFilterEntry(this, extension);
                        this.mExtensionEntiryMap.Add(entry.Extension, entry);
                        this.mAllExtensions.Add(extension);
                    }
                }
            }
            catch (Exception e)
            {
                sybelio.Diagnostics.Log.Error(e, "Error while initializing extensions for filter {0}", this.DisplayName);
            }

            // Every known extension starts active, so the filter first passes items of all the
            // type's formats.
            this.mActiveExtensions = ImmutableHashSet.CreateRange(this.mAllExtensions);

            this.UpdateCachedFilter();

            this.mIsEnabled = this.ItemType.IsActive;

            // Subscribed only after the map is filled, so the handler diffs against a complete set
            // of entries.
            this.mTypeSystem.ItemTypeExtensionsChanged += OnItemTypeSystemExtensionsChangedEventHandler;
        }
        
        public override void Reset()
        {
            // A disabled filter is left untouched.
            if (!this.IsEnabled)
            {
                return;
            }

            // Clears inversion and turns every entry back on before activating the filter itself.
            this.IsInverted = false;

            // Activate all entries
            foreach (var entry in this.DynamicEntries)
            {
                entry.Activate();
            }

            this.Activate();
        }

        public override void AttachToContainer(IItemsContainer container)
        {
            if (!this.IsEnabled)
            {
                return;
            }

            // Disposes any previous tracker and zeroes the counts first, so a second attach does
            // not leave two trackers feeding ItemsCount.
            this.DetachFromContainer();

            // The state is built from mAllExtensions and also carries the
            // HasProcessedExtensionChangingEvent flag used by the background callback.
            var state = new ItemsContainerSettionState(this.mAllExtensions);

            // ProcessItemsOnBackground fills ctx.Result or cancels the update; UpdateOnMainThread
            // then applies that result.
            this.mContainerTracker = new ItemsContainerTracker<ContainerChange>(
                this.mDispatcher, 
                container, 
                this.ProcessItemsOnBackground, 
                this.UpdateOnMainThread,
                true, 
                true, 
                state);
        }
        
        public override void DetachFromContainer()
        {
            // Check for null since this method can be called even if nothing was attached to a container before
            this.ItemsCount = 0;

            if (this.mContainerTracker != null)
            {
                this.mContainerTracker.Dispose();
                this.mContainerTracker = null;
            }

            // Every entry is reset through Invalidate along with the zeroed total.
            foreach (DynamicFilterEntry entry in this.mExtensionEntiryMap.Values)
            {
                entry.Invalidate();
            }
        }

        public void ActivateAllEntries()
        {
            // Only entries whose IsValid is true are switched on; UpdateOnMainThread sets IsValid
            // from whether the entry's count is positive.
            this.ActivateEntries(this.DynamicEntries.Where(e => e.IsValid).Cast<DynamicFilterEntry>());
        }

        public void ActivateSingleEntry(IDynamicFilterPluginEntry entryToActivate)
        {
            // Everything is deactivated first, so only the given entry's extension ends up active;
            // this can raise a Remove event and then an Add event.
            this.DeactivateEntries(this.DynamicEntries.Cast<DynamicFilterEntry>());
            this.ActivateEntries(new DynamicFilterEntry[] { (DynamicFilterEntry)entryToActivate });
        }

        private void ProcessItemsOnBackground(ItemsContainerTrackerContext<ContainerChange> ctx)
        {
            // Collects deltas into a new ContainerChange and never touches ItemsCount directly;
            // that happens in UpdateOnMainThread.
            var result = new ContainerChange();
            var state = (ItemsContainerSettionState) ctx.State;
            var allExtensions = state.AllExtensions;

            var itemsChangingArgs = ctx.ItemsChangingEventArgs;
            // An extension change arrives as a changing event with the old value, then a changed
            // event with the new one. The old extension is counted out here.
            if (itemsChangingArgs != null && itemsChangingArgs.PropertyName == "Extension")
            {
                var item = itemsChangingArgs.Object;

                if (allExtensions.Contains(item.Extension))
                {
                    this.ItemsRemoved(result, new[] { item.Extension });

                    // Records that the old value was counted out; the changed branch below clears
                    // the flag again.
                    state.HasProcessedExtensionChangingEvent = true;
                }
            }

            var itemsChangedArgs = ctx.ItemsChangedEventArgs;
            // Handled for every rename, so a rename from an untracked format into one of this
            // type's is counted too. Example: an item going from one of this type's formats to
            // another gives -1 then +1, so the net ItemsCount is 0. ItemsAvailableForFiltering
            // still keeps the update from being cancelled.
            if (itemsChangedArgs != null && itemsChangedArgs.PropertyName == "Extension")
            {
                state.HasProcessedExtensionChangingEvent = false;
                result.ItemsAvailableForFiltering = true;

                var item = itemsChangedArgs.Object;

                // A rename out of this type's formats was already counted out by the changing
                // event.
                if (allExtensions.Contains(item.Extension))
                {
                    this.ItemsAdded(result, new[] { item.Extension });
                }
            }

            // For collection adds and removes, only items whose extension this filter tracks are
            // counted.
            if (ctx.Action != null)
            {
                var extensions = ctx.Items.Where(i => allExtensions.Contains(i.Extension)).Select(i => i.Extension).ToArray();

                if (!extensions.Any())
                {
                    // No relevant items, so the main-thread step is skipped and no result is set.
                    ctx.CancelUpdate = true;
                    return;
                }

                if (ctx.Action == NotifyCollectionChangedAction.Add)
                {
                    this.ItemsAdded(result, extensions);
                }
                else if (ctx.Action == NotifyCollectionChangedAction.Remove)
                {
                    this.ItemsRemoved(result, extensions);
                }
            }

            // The main-thread step is skipped when the net count is zero and no rename happened.
            // Example: adding three items of this type gives ItemsCount 3, so the update goes
            // ahead.
            ctx.CancelUpdate = result.ItemsCount == 0 && result.ItemsAvailableForFiltering == false;
            ctx.Result = result;
        }

        /// <summary>
        /// Adds one to the total and to the matching per-extension delta for each element, creating
        /// the delta record on first use. Example: [a, a, b] gives ItemsCount +3, a +2, b +1.
        /// </summary>
        private void ItemsAdded(ContainerChange change, FileExtension[] extensions)
        {
            foreach (var extension in extensions)
            {
                change.ItemsCount++;

                ContainerChangeExtensionData extensionData = null;

                if (!change.Extensions.TryGetValue(extension, out extensionData))
                {
                    extensionData = new ContainerChangeExtensionData(extension);
                    change.Extensions.Add(extension, extensionData);
                }

                extensionData.ItemsCountDelta++;
            }
        }

        /// <summary>
        /// Mirrors ItemsAdded with decrements. Example: [a, b] gives ItemsCount -2, a -1, b -1.
        /// </summary>
        private void ItemsRemoved(ContainerChange change, FileExtension[] extensions)
        {
            foreach (var extension in extensions)
            {
                change.ItemsCount--;

                ContainerChangeExtensionData extensionData = null;

                if (!change.Extensions.TryGetValue(extension, out extensionData))
                {
                    extensionData = new ContainerChangeExtensionData(extension);
                    change.Extensions.Add(extension, extensionData);
                }

                extensionData.ItemsCountDelta--;
            }
        }

        private void UpdateOnMainThread(ItemsContainerTrackerContext<ContainerChange> ctx)
        {
            var result = ctx.Result;

            // Applies the net delta to the running total.
            this.ItemsCount += result.ItemsCount;

            // When the total reaches zero, every entry is invalidated and this change's
            // per-extension deltas are not applied.
            if (this.ItemsCount == 0)
            {
                foreach (DynamicFilterEntry extensionEntry in this.mExtensionEntiryMap.Values)
                {
                    extensionEntry.Invalidate();
                }
            }
            else
            {
                foreach (DynamicFilterEntry extensionEntry in this.mExtensionEntiryMap.Values)
                {
                    ContainerChangeExtensionData extensionData = null;
                    // Only entries this change touched are updated, and an entry stays valid while
                    // its count is positive. Example: count 2 with delta -2 gives 0, so IsValid
                    // becomes false.
                    if (result.Extensions.TryGetValue(extensionEntry.Extension, out extensionData))
                    {
                        extensionEntry.ItemsCount += extensionData.ItemsCountDelta;
                        extensionEntry.IsValid = extensionEntry.ItemsCount > 0;
                    }
                }
            }

            // Set for renames, so filtering is checked again even when the counts net out.
            if (result.ItemsAvailableForFiltering == true)
            {
                this.OnItemsAvailableForFiltering();
            }
        }
                
        internal void ActivateEntries(IEnumerable<DynamicFilterEntry> entries)
        {
            // Only extensions that were not active yet are added and collected. If all were
            // already active, there is no rebuild and no event.
            var list = new List<DynamicFilterEntry>();

            foreach (DynamicFilterEntry entry in entries)
            {
                if (!this.mActiveExtensions.Contains(entry.Extension))
                {
                    this.mActiveExtensions = this.mActiveExtensions.Add(entry.Extension);
                    list.Add(entry);
                }
            }

            if (list.Any())
            {
                // IsActive is set on every entry passed in, but the Add event lists only the newly
                // activated ones.
                foreach (DynamicFilterEntry entry in entries)
                {
                    entry.IsActive = true;
                }
                
                this.UpdateCachedFilter();

                this.RaiseActiveEntriesChanged(NotifyCollectionChangedAction.Add, list);
            }
        }

        internal void DeactivateEntries(IEnumerable<DynamicFilterEntry> entries)
        {
            // Only entries that were active are cleared and listed; the filter is rebuilt and a
            // Remove event is raised only if at least one changed.
            var list = new List<DynamicFilterEntry>();

            foreach (DynamicFilterEntry entry in entries)
            {
                if (this.mActiveExtensions.Contains(entry.Extension))
                {
                    this.mActiveExtensions = this.mActiveExtensions.Remove(entry.Extension);
                    list.Add(entry);

                    entry.IsActive = false;
                }
            }

            if (list.Any())
            {
                this.UpdateCachedFilter();

                if (this.ActiveEntriesChanged != null)
                {
                    this.ActiveEntriesChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, list));
                }
            }
        }
        
        public override ItemsFilter CreateFilter()
        {
            // Returns the same instance until the next UpdateCachedFilter.
            return this.mCachedFilter;
        }

        private void UpdateCachedFilter()
        {
            // Copies the current active set into a local so the lambda keeps that snapshot.
            // IsInverted is also read at build time.
            var activeExtensions = this.mActiveExtensions;

            // The first predicate passes items of this type whose extension is active; the second
            // only checks that the item is of this type. Example: with active {a} and all {a, b},
            // an item with b is targeted but not passed.
            this.mCachedFilter = new ItemsFilter(this, this.IsInverted, (item, filter) => this.TargetsItemCore(item) && activeExtensions.Contains(item.Extension), (item, filter) => this.TargetsItemCore(item));
        }

        protected override bool TargetsItemCore(IBaseItem item)
        {
            // An item belongs to this type when its extension is one of the tracked extensions.
            return this.mAllExtensions.Contains(item.Extension);
        }

        private void RaiseEntriesChanged(NotifyCollectionChangedAction action, List<DynamicFilterEntry> entries)
        {
            NotifyCollectionChangedEventHandler handler = this.EntriesChanged;
            if (handler != null)
            {
                handler(this, new NotifyCollectionChangedEventArgs(action, entries));
            }
        }

        private void RaiseActiveEntriesChanged(NotifyCollectionChangedAction action, List<DynamicFilterEntry> entries)
        {
            NotifyCollectionChangedEventHandler handler = this.ActiveEntriesChanged;
            if (handler != null)
            {
                handler(this, new NotifyCollectionChangedEventArgs(action, entries));
            }
        }

        private void OnItemTypeSystemExtensionsChangedEventHandler(object sender, sybelio.SingleValueEventArgs<ItemTypeID> e)
        {
            // Changes to other item types are ignored.
            if (e.Value != this.ItemType.TypeID)
            {
                return;
            }

            // Diffs the type's current extensions against the entries. Entries whose extension is
            // gone are dropped from all three sets, and whatever is left in this set afterwards is
            // new.
            var itemTypeExtensions = this.ItemType.AllExtensions.ToHashSet();

            var removedEntries = new List<DynamicFilterEntry>();

            // Iterates over a copy because the map is changed inside the loop.
            foreach (var entryPlugin in this.mExtensionEntiryMap.Values.ToArray())
            {
                var entry = (DynamicFilterEntry)entryPlugin;
                
                if (!itemTypeExtensions.Contains(entry.Extension))
                {
                    entry.Deactivate();
                    entry.IsValid = false;
                    this.mExtensionEntiryMap.Remove(entry.Extension);
                    this.mAllExtensions.Remove(entry.Extension);
                    this.mActiveExtensions = this.mActiveExtensions.Remove(entry.Extension);
                    removedEntries.Add(entry);
                }

                // Striking each existing extension leaves only the newly added ones in the set.
                itemTypeExtensions.Remove(entry.Extension);
            }

            if (removedEntries.Any())
            {
                // Removals are announced before additions, each through EntriesChanged and then
                // ActiveEntriesChanged.
                this.UpdateCachedFilter();

                this.RaiseEntriesChanged(NotifyCollectionChangedAction.Remove, removedEntries);
                this.RaiseActiveEntriesChanged(NotifyCollectionChangedAction.Remove, removedEntries);
            }

            if (itemTypeExtensions.Any())
            {
                var addedEntries = new List<DynamicFilterEntry>();

                foreach (var extention in itemTypeExtensions)
                {
                    var entry = new DynamicFilterEntry(this, extention);
                    this.mExtensionEntiryMap.Add(entry.Extension, entry);
                    this.mAllExtensions.Add(extention);
                    // New extensions start active, as they do in Initialize.
                    this.mActiveExtensions = this.mActiveExtensions.Add(extention);
                    addedEntries.Add(entry);
                }
                
                this.UpdateCachedFilter();

                this.RaiseEntriesChanged(NotifyCollectionChangedAction.Add, addedEntries);
                this.RaiseActiveEntriesChanged(NotifyCollectionChangedAction.Add, addedEntries);
            }
        }
    }
}
