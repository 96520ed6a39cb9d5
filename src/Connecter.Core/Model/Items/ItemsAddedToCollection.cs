/*
 * Domain event naming a collection and the IDs of items added to it; the ID sequence is stored as
 * passed.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    public class ItemsAddedToCollection : IDomainEvent
    {
        public IEnumerable<long> ItemIDs { get; private set; }
        public IItemsCollection ItemsCollection { get; private set; }

        public ItemsAddedToCollection(IEnumerable<long> itemIDs, IItemsCollection itemsCollection)
        {
            ItemIDs = itemIDs;
            ItemsCollection = itemsCollection;
        }
    }
}
