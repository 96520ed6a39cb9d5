/*
 * Domain event for a renamed items collection, keeping the name from before the rename next to the
 * collection object. Note that the constructor takes the collection first and the old name second.
 */
namespace Connecter.Model.Items
{
    using Connecter.Model.BusinessObjects;

    public class ItemsCollectionRenamed : IDomainEvent
    {
        #region Public Properties

        public string OldName { get; private set; }

        public IItemsCollection ItemsCollection { get; private set; }

        #endregion Public Properties

        #region Public Constructors

        public ItemsCollectionRenamed(IItemsCollection itemsCollection, string oldName)
        {
            this.ItemsCollection = itemsCollection;
            this.OldName = oldName;
        }

        #endregion Public Constructors
    }
}
