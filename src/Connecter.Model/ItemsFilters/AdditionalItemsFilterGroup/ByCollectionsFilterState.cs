/*
 * Specialises the common session state for collections. Removing an entry replaces the immutable
 * dictionary with one lacking the entry's collection, leaving snapshots published earlier
 * unchanged.
 */
namespace Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup
{
    using Connecter.Model.BusinessObjects;
    using System.Collections.Generic;
    using System.Collections.Immutable;


    internal class ByCollectionsFilterState : CommonFilterSessionState<IItemsCollection, ByCollectionsFilterEntry>
    {
        public override void RemoveEntry(ByCollectionsFilterEntry entry)
        {
            mEntityDictionary = mEntityDictionary.Remove(entry.Collection);
        }
    }
}
