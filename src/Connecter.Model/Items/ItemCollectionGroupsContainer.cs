/*
 * A MEF part holding collection groups. It is exported as both its class and
 * IItemCollectionGroupsContainer, and is Shared, so imports of either type get one instance per
 * container.
 */
using System.ComponentModel.Composition;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    [Export(typeof(ItemCollectionGroupsContainer))]
    [Export(typeof(IItemCollectionGroupsContainer))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ItemCollectionGroupsContainer : EntitiesContainerBase<IItemsCollectionGroup>, IItemCollectionGroupsContainer
    {
        public ItemCollectionGroupsContainer()
        {
        }
    }
}
