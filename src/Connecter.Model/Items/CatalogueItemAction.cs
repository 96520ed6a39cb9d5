using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
  /// <summary>
  /// Catalogues one item: its entity is looked up or made in the workspace store, and the item
  /// takes the entity's ID, Guid, description and rating. An item catalogued meanwhile is left
  /// as it is.
  /// </summary>
  internal class CatalogueItemAction : ItemsActionBase
  {
    private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
    private readonly CatalogueItemActionParams mParams;

    /// <summary>
    /// Like star and hide, cataloguing asks for no specific permission.
    /// </summary>
    public override string Permissions { get { return "None"; } }

    public CatalogueItemAction(ITransactionManager transactionManager, IPermissionsManager permissionsManager, IWorkspaceServiceProvider workspaceServiceProvider, CatalogueItemActionParams prms)
      : base(transactionManager, permissionsManager, prms.Item)
    {
      mWorkspaceServiceProvider = workspaceServiceProvider;
      mParams = prms;
    }

    protected override async Task ExecuteCoreAsync(ITransaction tx)
    {
      if (mParams.Item.IsCatalogued)
        return;

      var entity = await mWorkspaceServiceProvider.StartWorkspaceCommandAsync(
        WorkspaceCommandOptions.SaveChanges,
        cmdCtx => cmdCtx.GetOrCreateEntityFor(mParams.Item)).ConfigureAwait(false);

      mParams.Item.Catalogue(tx, entity.ID, entity.Guid.ToGuid(), entity.Description, entity.Rating);
    }
  }
}
