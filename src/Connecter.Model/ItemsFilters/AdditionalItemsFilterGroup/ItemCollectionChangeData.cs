/*
 * Signed running change in one collection's item count during a background pass; it starts at
 * zero.
 */
namespace Connecter.Model.ItemsFilters.AdditionalItemsFilterGroup
{
    using Connecter.Model.BusinessObjects;

    internal class ItemCollectionChangeData
    {
        public readonly IItemsCollection Collection;
        public int ItemsCountDelta;

        public ItemCollectionChangeData(IItemsCollection collection)
        {
            Collection = collection;
        }
    }
}
