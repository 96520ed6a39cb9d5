/*
 * Collects the result of one background pass: a signed item-count delta for each touched
 * collection, plus the entries that pass created, removed or updated, which UpdateOnMainThread
 * then applies. IsInverted is handed to the base class.
 */
namespace Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup
{
    using Connecter.Model.BusinessObjects;
    using System.Collections.Generic;

    internal class ByCollectionsFilterChange : AdditionalFilterContainerChange
    {
        /// <summary>
        /// One record per collection touched in the pass, keyed by collection.
        /// </summary>
        public readonly Dictionary<IItemsCollection, ItemCollectionChangeData> Changes;
        public readonly List<ByCollectionsFilterEntry> NewEntries = new List<ByCollectionsFilterEntry>();
        public readonly List<ByCollectionsFilterEntry> RemovedEntries = new List<ByCollectionsFilterEntry>();
        public readonly List<ByCollectionsFilterEntry> EntriesToUpdate = new List<ByCollectionsFilterEntry>();

        public ByCollectionsFilterChange(bool isFilterInverted)
            : base(isFilterInverted)
        {
            Changes = new Dictionary<IItemsCollection, ItemCollectionChangeData>();
        }

        /// <summary>
        /// Creates a zero record on first touch and then adds count; for example, two increments
        /// and one decrement leave +1.
        /// </summary>
        public void IncrementCountDelta(IItemsCollection collection, int count = 1)
        {
            ItemCollectionChangeData data = null;
            if (!Changes.TryGetValue(collection, out data))
            {
                data = new ItemCollectionChangeData(collection);
                Changes.Add(collection, data);
            }
            data.ItemsCountDelta += count;
        }

        public void DecrementCountDelta(IItemsCollection collection, int count = 1)
        {
            ItemCollectionChangeData data = null;
            if (!Changes.TryGetValue(collection, out data))
            {
                data = new ItemCollectionChangeData(collection);
                Changes.Add(collection, data);
            }
            data.ItemsCountDelta -= count;
        }
    }
}
