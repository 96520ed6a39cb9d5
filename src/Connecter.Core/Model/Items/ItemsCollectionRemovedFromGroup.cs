/*
 * Domain event carrying both the removed collection and the group it left.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    public class ItemsCollectionRemovedFromGroup : IDomainEvent
    {
        public IItemsCollectionGroup Group { get; private set; }
        public IItemsCollection ItemsCollection { get; private set; }

        public ItemsCollectionRemovedFromGroup(IItemsCollection itemsCollection, IItemsCollectionGroup group)
        {
            // The constructor takes the collection first and the group second.
            ItemsCollection = itemsCollection;
            Group = group;
        }
    }
}
