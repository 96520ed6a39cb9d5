/*
 * Puts an item's first unapproved version on review. It checks that the workspace directory
 * exists, picks the first version that is neither Approved nor Obsolete, and downloads that
 * version's main preview into a fresh local folder through DownloadPreviewContentAction. It then
 * records the preview and moves the version to OnReview. Afterwards it clears preview data from
 * the item's versions in InRender or ReadyToRev and deletes their stored variants as one batch.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Model.Items;
using Connecter.Model.BusinessObjects;
using Connecter.IO;
using System;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
  internal class ReviewVersionAction : VersionControlItemAction
  {
    private readonly IFileSystem mFileSystem;
    private readonly IStorageProvider mStorageProvider;
    private readonly IWorkspaceStateService mCurrentStateService;
    private readonly IVersionControlBatchExecutor mBatchExecutor;
    private readonly ReviewVersionActionParams mParams;
    /// <summary>
    /// Filled only by RemoveOldVariants and never cleared, so running the same instance twice would
    /// add the versions again.
    /// </summary>
    private readonly List<ItemVersion> mVariantsToDelete;

    public ReviewVersionAction(IFileSystem fileSystem, IStorageProvider storageProvider, IWorkspaceStateService currentStateService, IVersionControlBatchExecutor batchExecutor,
      ReviewVersionActionParams actionParams)
    {
      Guard.NotNull(() => fileSystem, fileSystem);
      Guard.NotNull(() => storageProvider, storageProvider);
      Guard.NotNull(() => currentStateService, currentStateService);
      Guard.NotNull(() => batchExecutor, batchExecutor);
      Guard.NotNull(() => actionParams, actionParams);

      mFileSystem = fileSystem;
      mStorageProvider = storageProvider;
      mCurrentStateService = currentStateService;
      mBatchExecutor = batchExecutor;
      mParams = actionParams;
      mVariantsToDelete = new List<ItemVersion>();
    }

    protected override async Task<ReadOnlyTeamworkResult<ReviewVersionsResult>> ExecuteActionAsync(CancellationToken cancellationToken)
    {
      var sourceDirectory = mFileSystem.FindDirectory(mParams.WorkspaceDirectory);
      if (!sourceDirectory.Exists())
        return ReadOnlyTeamworkResult<ReviewVersionsResult>.Failed(ReviewVersionsResult.WorkspaceDirectoryPathNotFound());

      // Versions are scanned in the order the params supply them, and the first match is taken.
      var version = GetLastVersionToUpdateInStorage();

      if (version == null)
        return ReadOnlyTeamworkResult<ReviewVersionsResult>.Failed(ReviewVersionsResult.FileHasNoVersions());

      var result = await AddOrUpdateMainFilePreview(version.FileLocation, version.FileHash, version.ThumbnailFormat, cancellationToken);
      // "Not available" counts as acceptable here; only a real download failure, or a result with
      // no value (such as a cancelled one), stops the review.
      if (result.Value == null || (!result.Value.FileReviewNotAvailable() && !result.Value.IsSuccessful()))
        return result;

      // When no preview file exists, the item's own checksum is used as the preview hash, so the
      // version still gets a preview entry.
      var previewHash = result.Value.FileReviewNotAvailable() ? mParams.Item.SHA265CheckSum : result.Value.GetPreviewFileHash();

      version.AddPreview(previewHash, FileType.FPF_ProductPreview, VersionStatus.OnReview);
      // Runs after AddPreview so it reads the preview and thumbnail hashes that were just set on
      // the version.
      await ExecuteAsync(new UpdateStageAction(version, VersionStatus.OnReview, version.PreviewHash, version.ThumbnailHash));

      // Cleanup runs only after the reviewed version has been updated, and its outcome does not
      // change the returned result.
      await RemoveOldVariants();

      return result;
    }

    private async Task<ReadOnlyTeamworkResult<ReviewVersionsResult>> AddOrUpdateMainFilePreview(string fileStorageLocation, SHA256Hash fileHash,
      FileExtension fileFormat, CancellationToken cancellationToken)
    {
      // Deletes the item's whole download folder first, so files from earlier reviews do not
      // remain next to the new download.
      if (mFileSystem.FindDirectory(mParams.VersionDownloadsDirectoryPath + "/" + mParams.Item.Guid).Exists())
        mFileSystem.DeleteDirectory(mParams.VersionDownloadsDirectoryPath + "/" + mParams.Item.Guid);

      // For a downloads root D this yields D/<item guid>/main.
      var directoryPath = mParams.VersionDownloadsDirectoryPath + "/" + mParams.Item.Guid + "/main";
      return await DownloadPreviewContentAction(directoryPath, fileStorageLocation, fileHash, fileFormat, cancellationToken);
    }

    protected override ReadOnlyTeamworkResult<ReviewVersionsResult> MapCancellationToOperationPreparationFailedResult()
    {
      return ReadOnlyTeamworkResult<ReviewVersionsResult>.CancelledInPreparation();
    }

    protected override ReadOnlyTeamworkResult<ReviewVersionsResult> MapCancellationToOperationAbortedResult()
    {
      return ReadOnlyTeamworkResult<ReviewVersionsResult>.CancelledAfterCommit();
    }

    private MapRevisionDetails GetLastVersionToUpdateInStorage()
    {
      // Returns null when every version is Approved or Obsolete, or when there are none; the
      // caller turns that into FileHasNoVersions.
      return mParams.Versions.Where(v => v.Stage != VersionStatus.Approved && v.Stage != VersionStatus.Obsolete).FirstOrDefault();
    }

    private async Task<ReadOnlyTeamworkResult<ReviewVersionsResult>> DownloadPreviewContentAction(string previewDownloadDirectoryPath, string fileStorageLocation, SHA256Hash fileHash,
      FileExtension fileFormat, CancellationToken cancellationToken)
    {
      var previewContentAction = new DownloadPreviewContentAction(mFileSystem, mStorageProvider,
        new DownloadPreviewContentActionParams(mParams.Item.Guid, fileHash, fileFormat, fileStorageLocation, previewDownloadDirectoryPath, cancellationToken));

      var downloadResult = await previewContentAction.ExecuteAsync();

      // Any unsuccessful outcome becomes DownloadContentFailed, so the cancelled check below
      // applies only to results that count as successful.
      if (!downloadResult.Value.IsSuccessful())
        return ReadOnlyTeamworkResult<ReviewVersionsResult>.Failed(ReviewVersionsResult.DownloadContentFailed());

      if (downloadResult.Value.DownloadCancelled())
        return ReadOnlyTeamworkResult<ReviewVersionsResult>.CancelledInPreparation();

      return ReadOnlyTeamworkResult<ReviewVersionsResult>.Succeeded(ReviewVersionsResult.Succeeded());
    }

    private async Task RemoveOldVariants()
    {
      foreach (var version in mParams.Versions)
      {
        // Collects only versions whose ItemID matches this item and whose stage is InRender or
        // ReadyToRev.
        if (HasOneOfTheRightStates(version, VersionStatus.InRender, VersionStatus.ReadyToRev))
          mVariantsToDelete.Add(version);
      }

      // The last collected version is kept out of deletion when it is Approved, has a preview
      // hash, and the current user is a Reviewer or Manager.
      if (mVariantsToDelete.Count > 0 && LastApprovedVersionContainsPreview(mVariantsToDelete.Last(), mCurrentStateService.CurrentUser.Role))
        mVariantsToDelete.RemoveAt(mVariantsToDelete.Count - 1);

      foreach (var prevVersion in mVariantsToDelete)
        await ExecuteAsync(new UpdateStageAction(prevVersion, prevVersion.Stage, null, null));

      if (mVariantsToDelete.Count > 0)
        await mBatchExecutor.ExecuteAsync(mVariantsToDelete.Select(v => new RemoveVariantAction(mStorageProvider, new TransactionManager(),
          new WorkspaceServiceProvider(), new RemoveVariantActionParams(mParams.Item, v))).ToArray());
    }

    private bool HasOneOfTheRightStates(ItemVersion version, params VersionStatus[] states)
    {
      return states.Contains(version.Stage) && mParams.Item.ID == version.ItemID;
    }

    private bool LastApprovedVersionContainsPreview(ItemVersion lastApprovedVersion, UserRole userRole)
    {
      return lastApprovedVersion.Stage == VersionStatus.Approved
        && (userRole == UserRole.Reviewer || userRole == UserRole.Manager)
        && lastApprovedVersion.PreviewHash != null;
    }
  }
}
