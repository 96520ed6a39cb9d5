/*
 * Domain event listing the item IDs removed from one collection. The single-ID constructor wraps
 * the ID in a one-element array and delegates, so handlers always read ItemIDs as a sequence. The
 * list form stores the sequence as passed.
 */
namespace Connecter.Model.Items
{
    using System.Collections.Generic;

    using Connecter.Model.BusinessObjects;

    public class ItemsRemovedFromCollection : IDomainEvent
    {
        #region Public Properties

        public IEnumerable<long> ItemIDs { get; private set; }

        public IItemsCollection ItemsCollection { get; private set; }

        #endregion Public Properties

        #region Public Constructors

        public ItemsRemovedFromCollection(long itemID, IItemsCollection itemsCollection)
            : this(new[] { itemID }, itemsCollection)
        {
        }

        public ItemsRemovedFromCollection(IEnumerable<long> itemIDs, IItemsCollection itemsCollection)
        {
            this.ItemIDs = itemIDs;
            this.ItemsCollection = itemsCollection;
        }

        #endregion Public Constructors
    }
}
