/*
 * Downloads one stored version file for an item into a local directory, as a cancellable
 * version-control action. The constructor ties the action to the token in its params, and
 * ExecuteActionAsync checks for cancellation before doing any work. It then makes sure the target
 * directory exists and returns a "not available" success when there is no hash or format.
 * Otherwise it asks the storage provider for the content, and a failed download has its local file
 * deleted before a failure is returned.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
  internal class DownloadPreviewContentAction : VersionControlItemAction
  {
    private readonly IFileSystem mFileSystem;
    private readonly IStorageProvider mStorageProvider;
    private readonly DownloadPreviewContentActionParams mParams;

    public DownloadPreviewContentAction(IFileSystem fileSystem, IStorageProvider storageProvider, DownloadPreviewContentActionParams actionParams)
    {
      Guard.NotNull(() => fileSystem, fileSystem);
      Guard.NotNull(() => storageProvider, storageProvider);
      Guard.NotNull(() => actionParams, actionParams);

      mFileSystem = fileSystem;
      mStorageProvider = storageProvider;
      mParams = actionParams;
      // Ties this action's cancellation to the token supplied in the params.
      AsCancellable(mParams.CancellationToken);
    }

    protected override async Task<ReadOnlyTeamworkResult<DownloadVersionFileContentResult>> ExecuteActionAsync(CancellationToken cancellationToken)
    {
      if (cancellationToken.IsCancellationRequested)
        return CancelledDownloadInPreparation();

      // The directory is created even when the check below returns early without downloading
      // anything.
      if (!mFileSystem.FindDirectory(mParams.DownloadDirectoryPath).Exists())
        mFileSystem.AddDirectory(mParams.DownloadDirectoryPath);

      // A missing hash or the default extension is a normal case, not an error: the caller gets a
      // success whose value says no version file exists.
      if (mParams.FileHash == null || mParams.FileFormat == FileExtension.Default)
        return ReadOnlyTeamworkResult<DownloadVersionFileContentResult>.Succeeded(DownloadVersionFileContentResult.VersionFileNotAvailable());

      // Passes two dot-prefixed extensions: the requested format and the format recorded in the
      // hash itself.
      var result = await mStorageProvider.DownloadVersionContent(mParams.ItemID, mParams.FileHash, mParams.FileLocation,
        mParams.DownloadDirectoryPath, mParams.FileFormat.WithDotPrefix(), mParams.FileHash.FileFormat.WithDotPrefix());

      if (result.Value.DownloadFailed())
      {
        // Removes the file at the provider's local path, so no partial content stays behind for a
        // later read.
        mFileSystem.DeleteFile(result.Value.DownloadedLocalPath);
        return ReadOnlyTeamworkResult<DownloadVersionFileContentResult>.Failed(DownloadVersionFileContentResult.Failed());
      }

      return result;
    }

    protected override ReadOnlyTeamworkResult<DownloadVersionFileContentResult> MapCancellationToOperationPreparationFailedResult()
    {
      return new ReadOnlyTeamworkResult<DownloadVersionFileContentResult>(TeamworkResult.CancelledInPreparation, null);
    }

    protected override ReadOnlyTeamworkResult<DownloadVersionFileContentResult> MapCancellationToOperationAbortedResult()
    {
      return new ReadOnlyTeamworkResult<DownloadVersionFileContentResult>(TeamworkResult.CancelledAfterCommit, null);
    }

    private ReadOnlyTeamworkResult<DownloadVersionFileContentResult> CancelledDownloadInPreparation()
    {
      // Unlike the mapping above, this carries a Cancelled value, so callers that read Value get a
      // result instead of null.
      return new ReadOnlyTeamworkResult<DownloadVersionFileContentResult>(TeamworkResult.CancelledInPreparation, DownloadVersionFileContentResult.Cancelled());
    }
  }
}
