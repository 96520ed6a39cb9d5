/*
 * Exports collection-group data access for serverless team workspaces, read-only and writable,
 * taking all behaviour from DummyDataProviderBase.
 */
namespace Connecter.Teamwork.DataAccess.ServerlessWorkspace
{
    #region using...

    using System.ComponentModel.Composition;
    using Connecter.DataAccess;
    using Connecter.Model.BusinessObjects;

    #endregion

    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IReadOnlyItemsCollectionGroupsDataProvider))]
    [Export(typeof(IItemsCollectionGroupsDataProvider))]
    internal class ItemsCollectionGroupsDataProvider : DummyDataProviderBase<ItemCollectionGroupEntity>, IItemsCollectionGroupsDataProvider
    {
    }
}
