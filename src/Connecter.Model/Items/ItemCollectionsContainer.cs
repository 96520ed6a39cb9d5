/*
 * A MEF part holding collections. It is exported under its class and IItemCollectionsContainer,
 * and is Shared, so imports of either type get one instance per container.
 */
using System.ComponentModel.Composition;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    [Export(typeof(IItemCollectionsContainer))]
    [Export(typeof(ItemCollectionsContainer))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ItemCollectionsContainer : EntitiesContainerBase<IItemsCollection>, IItemCollectionsContainer
    {
        public ItemCollectionsContainer()
        {
        }
    }
}
