/*
 * Exports collection data access for serverless team workspaces, both read-only and writable, with
 * all behaviour inherited from DummyDataProviderBase and nothing added.
 */
namespace Connecter.Teamwork.DataAccess.ServerlessWorkspace
{
    #region using...

    using System.ComponentModel.Composition;
    using Connecter.DataAccess;
    using Connecter.Model.BusinessObjects;

    #endregion

    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IReadOnlyItemsCollectionsDataProvider))]
    [Export(typeof(IItemsCollectionsDataProvider))]
    internal class ItemCollectionsDataProvider : DummyDataProviderBase<ItemCollectionEntity>, IItemsCollectionsDataProvider
    {
    }
}
