/*
 * Shared base for the metadata filters. It holds the immutable entry array that subclasses fill,
 * exposes it as DynamicEntries, and keeps the filter's own active state in step with its entries.
 * The public methods for activating all entries, a single entry or resetting run their work
 * through mEntriesUpdateGuard.ActivateFor, while the internal ActivateEntries and
 * DeactivateEntries use its Guard method. Each reports changes through ActiveEntriesChanged before
 * calling Activate or Deactivate. Subclasses replace mEntries and announce the change with
 * RaiseEntriesChanged.
 */
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.Specialized;
using System.Linq;
namespace Connecter.Model.ItemsFilters.ByMetadataFilters
{
    internal abstract class MetadataFilterBase : ItemsFilterPluginBase, IDynamicItemsFilterPlugin
    {
        public override FilterPluginType FilterPluginType
        {
            get { return FilterPluginType.Metadata; }
        }

        public bool IsSubfilter
        {
            get { return false; }
        }

        public string DynamicEntriesDisplayName
        {
            get { return String.Empty; }
        }

        public IEnumerable<IDynamicFilterPluginEntry> DynamicEntries
        {
            get { return mEntries; }
        }

        /// <summary>
        /// Subclasses replace the whole array rather than mutating it. A default ImmutableArray has
        /// no backing array and throws when enumerated, which is why every subclass here assigns
        /// one in its constructor.
        /// </summary>
        protected ImmutableArray<IDynamicFilterPluginEntry> mEntries;

        public event NotifyCollectionChangedEventHandler EntriesChanged;
        public event NotifyCollectionChangedEventHandler ActiveEntriesChanged;

        /// <summary>
        /// Every entry-changing operation below passes through this single guard instance.
        /// </summary>
        private readonly EventCascadeGuard mEntriesUpdateGuard = new EventCascadeGuard();

        public MetadataFilterBase(ItemsFiltersPluginGroupBase group, string id)
            : base(group, id)
        {
        }

        public bool IsSubfilterOf(IDynamicItemsFilterPlugin dynamicFilter)
        {
            return false;
        }

        /// <summary>
        /// Only inactive entries are switched on and reported. The filter is activated only when at
        /// least one entry was switched on; if all were already active, nothing is raised.
        /// </summary>
        public void ActivateAllEntries()
        {
            mEntriesUpdateGuard.ActivateFor(() =>
            {
                var inactiveEntries = mEntries.Where(e => e.IsActive == false).ToList();

                if (inactiveEntries.Any())
                {
                    foreach (var entry in inactiveEntries)
                    {
                        entry.Activate();
                    }

                    RaiseActiveEntriesChanged(
                        NotifyCollectionChangedAction.Add,
                        inactiveEntries);

                    Activate();
                }
            });
        }

        /// <summary>
        /// Every other entry is deactivated and listed in the Remove notification, whether or not
        /// it was active before. The Add notification is raised first and lists the chosen entry
        /// only if it was off. For entries A (on), B (off) and C (on), selecting B raises Add [B]
        /// and then Remove [A, C].
        /// </summary>
        public void ActivateSingleEntry(IDynamicFilterPluginEntry entry)
        {
            mEntriesUpdateGuard.ActivateFor(() =>
            {
                var activatedEntries = new List<IDynamicFilterPluginEntry>();
                var deactivatedEntries = new List<IDynamicFilterPluginEntry>();
                if (entry.IsActive == false)
                {
                    entry.Activate();
                    activatedEntries.Add(entry);
                }

                foreach (var otherEntry in mEntries)
                {
                    if (entry != otherEntry)
                    {
                        otherEntry.Deactivate();
                        deactivatedEntries.Add(otherEntry);
                    }
                }

                if (activatedEntries.Any())
                {
                    RaiseActiveEntriesChanged(NotifyCollectionChangedAction.Add, activatedEntries);
                }

                if (deactivatedEntries.Any())
                {
                    RaiseActiveEntriesChanged(NotifyCollectionChangedAction.Remove, deactivatedEntries);
                }

                // The filter itself is activated only when an entry was switched on; picking an
                // already active entry leaves the filter as it is.
                if (activatedEntries.Any())
                {
                    Activate();
                }
            });
        }

        /// <summary>
        /// Deactivates the active entries, raises one Remove notification carrying
        /// mEntries.ToList(), and deactivates the filter. If no entry is active, nothing happens.
        /// </summary>
        public override void Reset()
        {
            mEntriesUpdateGuard.ActivateFor(() =>
            {
                var activeEntries = mEntries.Where(e => e.IsActive).ToList();

                if (activeEntries.Any())
                {
                    foreach (var entry in activeEntries)
                    {
                        entry.Deactivate();
                    }

                    RaiseActiveEntriesChanged(
                        NotifyCollectionChangedAction.Remove,
                        mEntries.ToList());

                    Deactivate();
                }
            });
        }

        /// <summary>
        /// Metadata filters need no link to a container, so attach and detach do nothing.
        /// </summary>
        public override void AttachToContainer(IItemsContainer container)
        {
        }

        public override void DetachFromContainer()
        {
        }

        /// <summary>
        /// Reports the given entries as added and activates the filter if it was inactive. IsActive
        /// is read before the notification, so a handler that activates the filter does not lead to
        /// a second Activate call. An empty array raises nothing.
        /// </summary>
        internal void ActivateEntries(IDynamicFilterPluginEntry[] entries)
        {
            mEntriesUpdateGuard.Guard(() =>
            {
                var isActive = IsActive;
                var addedEntries = new List<IDynamicFilterPluginEntry>();
                foreach (var entry in entries)
                {
                    addedEntries.Add(entry);
                }

                if (addedEntries.Any())
                {
                    RaiseActiveEntriesChanged(NotifyCollectionChangedAction.Add, addedEntries);

                    if (isActive == false)
                    {
                        Activate();
                    }
                }
            });
        }

        /// <summary>
        /// Clears IsActive on each entry; every entry must be a ByMetadataFilterEntry or the cast
        /// throws. After the Remove notification, the filter deactivates once no entry in mEntries
        /// remains active. An empty array raises nothing.
        /// </summary>
        internal void DeactivateEntries(IDynamicFilterPluginEntry[] entries)
        {
            mEntriesUpdateGuard.Guard(() =>
            {
                var removedEntries = new List<IDynamicFilterPluginEntry>();
                foreach (var entry in entries)
                {
                    var filterEntry = (ByMetadataFilterEntry)entry;
                    removedEntries.Add(filterEntry);
                    filterEntry.IsActive = false;
                }

                if (removedEntries.Any())
                {
                    RaiseActiveEntriesChanged(NotifyCollectionChangedAction.Remove, removedEntries);

                    if (mEntries.Any(e => e.IsActive) == false)
                    {
                        Deactivate();
                    }
                }
            });
        }

        protected void RaiseEntriesChanged(
            NotifyCollectionChangedAction action,
            List<IDynamicFilterPluginEntry> entries)
        {
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            NotifyCollectionChangedEventHandler entriesChanged = EntriesChanged;

            if (entriesChanged != null)
            {
                entriesChanged(this, new NotifyCollectionChangedEventArgs(action, entries));
            }
        }

        protected void RaiseActiveEntriesChanged(
            NotifyCollectionChangedAction action,
            List<IDynamicFilterPluginEntry> entries)
        {
            // Uses the same local-copy pattern as RaiseEntriesChanged, for the same reason.
            NotifyCollectionChangedEventHandler activeEntriesChanged = ActiveEntriesChanged;

            if (activeEntriesChanged != null)
            {
                activeEntriesChanged(this, new NotifyCollectionChangedEventArgs(action, entries));
            }
        }
    }
}
