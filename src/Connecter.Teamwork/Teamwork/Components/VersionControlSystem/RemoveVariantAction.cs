/*
 * Deletes a single variant of an item from storage as a transaction action, mapping the provider's
 * boolean answer to Failed or Succeeded. Unlike the full removal, it leaves the item's other
 * versions, local files and version-control state alone.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
  internal class RemoveVariantAction : VersionControlTransactionAction
  {
    private readonly IStorageProvider mStorageProvider;
    private readonly RemoveVariantActionParams mParams;

    public RemoveVariantAction(IStorageProvider storageProvider, ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServicesFactory, RemoveVariantActionParams actionParams)
      :base(transactionManager, workspaceServicesFactory)
    {
      Guard.NotNull(() => storageProvider, storageProvider);
      Guard.NotNull(() => actionParams, actionParams);

      mStorageProvider = storageProvider;
      mParams = actionParams;
    }

    protected override async Task<TeamworkResult> ExecuteActionAsync(CancellationToken cancellationToken)
    {
      // The variant is addressed by item guid, variant number and its own storage location.
      if (!await mStorageProvider.DeleteVariant(mParams.Item.Guid, mParams.Variant.VariantNumber, mParams.Variant.StorageLocation))
       return TeamworkResult.Failed;

      return TeamworkResult.Succeeded;
    }
  }
}
