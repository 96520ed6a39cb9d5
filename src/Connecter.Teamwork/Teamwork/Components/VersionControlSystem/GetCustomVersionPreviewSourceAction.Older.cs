/*
 * Wraps the previews generator's lookup of a custom preview source for a file path as a
 * version-control item action. The lookup runs synchronously inside ExecuteActionAsync, and its
 * value is returned as an already completed, successful task. Cancellation shows up only through
 * the two mapping overrides, and both of them return results with no value.
 */
using System.Threading;
using System.Threading.Tasks;
using Connecter.Model.Items;
using Connecter.Model;
using Connecter.IO;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
  internal class GetCustomVersionPreviewSourceAction : VersionControlItemAction
  {
    private readonly IFileSystem mFileSystem;
    private readonly IPreviewsGenerator mPreviewsGenerator;
    private readonly GetCustomVersionPreviewSourceActionParams mParams;

    public GetCustomVersionPreviewSourceAction(IFileSystem fileSystem, IPreviewsGenerator previewsGenerator, GetCustomVersionPreviewSourceActionParams actionParams)
    {
      Guard.NotNull(() => fileSystem, fileSystem);
      Guard.NotNull(() => previewsGenerator, previewsGenerator);
      Guard.NotNull(() => actionParams, actionParams);

      mFileSystem = fileSystem;
      mPreviewsGenerator = previewsGenerator;
      mParams = actionParams;
    }

    protected override Task<ReadOnlyTeamworkResult<CustomVersionPreviewSource>> ExecuteActionAsync(CancellationToken cancellationToken)
    {
      // The token is not consulted here; whatever the generator returns is wrapped as a success.
      var previewSource = mPreviewsGenerator.GetCustomPreviewSource(mParams.CustomPreviewFilePath);
      return AsyncTask.AsyncSuccess(ReadOnlyTeamworkResult<CustomVersionPreviewSource>.Succeeded(previewSource));
    }

    protected override ReadOnlyTeamworkResult<CustomVersionPreviewSource> MapCancellationToOperationPreparationFailedResult()
    {
      return new ReadOnlyTeamworkResult<CustomVersionPreviewSource>(TeamworkResult.CancelledInPreparation, null);
    }

    protected override ReadOnlyTeamworkResult<CustomVersionPreviewSource> MapCancellationToOperationAbortedResult()
    {
      return new ReadOnlyTeamworkResult<CustomVersionPreviewSource>(TeamworkResult.CancelledAfterCommit, null);
    }
  }
}
