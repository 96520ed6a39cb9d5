using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    /// <summary>
    /// The loaded groups of item collections.
    /// </summary>
    public interface IItemCollectionGroupsContainer : IEntitiesContainer<IItemsCollectionGroup>
    {
    }
}
