/*
 * Domain event carrying the collection added to a group; the group itself is not included.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    public class ItemsCollectionAddedToGroup : IDomainEvent
    {
        public IItemsCollection ItemsCollection { get; private set; }

        public ItemsCollectionAddedToGroup(IItemsCollection itemsCollection)
        {
            ItemsCollection = itemsCollection;
        }
    }
}
