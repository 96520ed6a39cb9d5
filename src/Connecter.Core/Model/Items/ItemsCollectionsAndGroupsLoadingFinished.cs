/*
 * Domain event carrying the loaded items collections and collection groups together. Both
 * sequences are stored by reference exactly as passed, so a lazy sequence is evaluated by whoever
 * reads it. Despite its singular name, ItemsCollectionGroup holds many groups.
 */
namespace Connecter.Model.Items
{
    using System.Collections.Generic;

    using Connecter.Model.BusinessObjects;

    public class ItemsCollectionsAndGroupsLoadingFinished : IDomainEvent
    {
        #region Public Properties

        public IEnumerable<IItemsCollection> ItemsCollections { get; private set; }

        public IEnumerable<IItemsCollectionGroup> ItemsCollectionGroup { get; private set; }

        #endregion Public Properties

        #region Public Constructors

        public ItemsCollectionsAndGroupsLoadingFinished(
            IEnumerable<IItemsCollection> itemsCollections,
            IEnumerable<IItemsCollectionGroup> itemsCollectionGroup)
        {
            this.ItemsCollections = itemsCollections;
            this.ItemsCollectionGroup = itemsCollectionGroup;
        }

        #endregion Public Constructors
    }
}
