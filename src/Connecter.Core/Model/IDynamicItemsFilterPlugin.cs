/*
 * Extends a filter plugin with a changing set of entries, raising NotifyCollectionChanged events
 * both for the entry list and for the active entries.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Connecter.Model
{
    public interface IDynamicItemsFilterPlugin : IItemsFilterPlugin
    {
        bool IsSubfilter { get; }

        string DynamicEntriesDisplayName { get; }
        IEnumerable<IDynamicFilterPluginEntry> DynamicEntries { get; }
        
        event NotifyCollectionChangedEventHandler EntriesChanged;
        event NotifyCollectionChangedEventHandler ActiveEntriesChanged;

        /// <summary>
        /// Takes another dynamic filter, so subfilter relations are tested pairwise between
        /// plugins.
        /// </summary>
        bool IsSubfilterOf(IDynamicItemsFilterPlugin dynamicFilter);

        void ActivateAllEntries();
        /// <summary>
        /// Takes one of the entries exposed by DynamicEntries, while ActivateAllEntries takes no
        /// argument.
        /// </summary>
        void ActivateSingleEntry(IDynamicFilterPluginEntry entry);
    }
}
