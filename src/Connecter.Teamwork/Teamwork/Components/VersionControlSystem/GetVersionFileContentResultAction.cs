/*
 * Reads the content of one stored version file for an item through the storage provider and
 * returns the provider's result unchanged, without writing anything to disk. Its cancellation
 * token comes from the params and is registered in the constructor. A request that is already
 * cancelled, or that has no hash, is answered without touching storage.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
  internal class GetVersionFileContentResultAction : VersionControlItemAction
  {
    private readonly IStorageProvider mStorageProvider;
    private readonly GetVersionFileContentResultActionParams mParams;

    public GetVersionFileContentResultAction(IStorageProvider storageProvider, GetVersionFileContentResultActionParams actionParams)
    {
      Guard.NotNull(() => storageProvider, storageProvider);
      Guard.NotNull(() => actionParams, actionParams);

      mStorageProvider = storageProvider;
      mParams = actionParams;
      AsCancellable(mParams.CancellationToken);
    }

    protected override async Task<ReadOnlyTeamworkResult<GetVersionFileContentResult>> ExecuteActionAsync(CancellationToken cancellationToken)
    {
      if (cancellationToken.IsCancellationRequested)
        return ReadOnlyTeamworkResult<GetVersionFileContentResult>.Cancelled(GetVersionFileContentResult.Cancelled);

      // A null hash means the version has no file of this kind, which is reported as a success
      // with a "not available" value rather than as a failure.
      if (mParams.FileHash == null)
        return ReadOnlyTeamworkResult<GetVersionFileContentResult>.Succeeded(GetVersionFileContentResult.VersionFileNotAvailable());

      return await mStorageProvider.GetVersionContent(mParams.ItemID, mParams.FileHash, mParams.FileLocation);
    }

    protected override ReadOnlyTeamworkResult<GetVersionFileContentResult> MapCancellationToOperationPreparationFailedResult()
    {
      return new ReadOnlyTeamworkResult<GetVersionFileContentResult>(TeamworkResult.CancelledInPreparation, null);
    }

    protected override ReadOnlyTeamworkResult<GetVersionFileContentResult> MapCancellationToOperationAbortedResult()
    {
      return new ReadOnlyTeamworkResult<GetVersionFileContentResult>(TeamworkResult.CancelledAfterCommit, null);
    }
  }
}
