using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    /// <summary>
    /// The item collections of the active workspace.
    /// </summary>
    public interface IItemCollectionsContainer : IEntitiesContainer<IItemsCollection>
    {
    }

    /// <summary>
    /// The groups of item collections of the active workspace.
    /// </summary>
    public interface IItemCollectionGroupsContainer : IEntitiesContainer<IItemsCollectionGroup>
    {
    }

    /// <summary>
    /// The dynamic subsets (saved searches) of the active workspace.
    /// </summary>
    public interface IDynamicSubsetsContainer : IEntitiesContainer<IDynamicSubset>
    {
    }

    /// <summary>
    /// The custom property definitions of the active workspace.
    /// </summary>
    public interface ICustomPropertyDefinitionsContainer : IEntitiesContainer<ICustomPropertyDefinition>
    {
    }
}
