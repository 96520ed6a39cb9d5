/*
 * Public entry points of VersionControlSystem for previews, review and removal. Each method builds
 * one action with its params from the system's shared services and either runs it directly or
 * hands it to the batch executor. Awaits use ConfigureAwait(false), so continuations do not return
 * to the caller's context. The Bytes methods read content through
 * GetVersionFileContentResultAction, while the other preview methods download into
 * mPreviewDownloadsDirectoryPath through DownloadPreviewContentAsync and refuse to run when that
 * directory is unset.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Model.Items;
using Connecter.Cryptography;
using System.ComponentModel.Composition;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using Connecter.IO;
using Connecter.Model;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
  internal partial class VersionControlSystem : IVersionControlSystem, IActionsWithExuctionStatusManager<IVersionControlItemAction>, IActionsWithExuctionStatusManager
  {
    public async Task<CustomVersionPreviewSource> GetCustomVersionPreviewSourceAsync(FilePath customPreviewFilePath, CancellationToken cancellation)
    {
      // Runs the action directly, not through the batch executor.
      return await new GetCustomVersionPreviewSourceAction(mFileSystem, mPreviewsGenerator, new GetCustomVersionPreviewSourceActionParams(customPreviewFilePath)).ExecuteAsync().ConfigureAwait(false);
    }

    public async Task<GetVersionFileContentResult> GetPreviewContentBytesAsync(IBaseItem item, IRevisionPreview preview, CancellationToken cancellation)
    {
      // Uses the preview's main hash; the thumbnail method below matches this one apart from using
      // ThumbnailHash.
      var getContentAction = new GetVersionFileContentResultAction(mStorageProvider,
        new GetVersionFileContentResultActionParams(item.Guid, preview.Hash, preview.StorageLocation, cancellation));

      return await getContentAction.ExecuteAsync().ConfigureAwait(false);
    }

    public async Task<DownloadVersionFileContentResult> GetPreviewContentAsync(IBaseItem item, IRevisionPreview preview,
      CancellationToken cancellation)
    {
      if (mPreviewDownloadsDirectoryPath.IsNullOrEmpty())
        return Connecter.Model.Items.DownloadVersionFileContentResult.VersionDownloadsDirectoryNotSet();

      // Uses PreviewFormat when it is set, otherwise the extension of the preview's file name, as
      // the saved file's extension.
      return await DownloadPreviewContentAsync(item.Guid, preview.Hash, preview.PreviewFormat.IsNotNullOrEmpty() ? preview.PreviewFormat : preview.FileName.Extension, preview.StorageLocation,
          mPreviewDownloadsDirectoryPath, cancellation).ConfigureAwait(false);
    }

    public async Task<GetVersionFileContentResult> GetPreviewThumbnailContentBytesAsync(IBaseItem item, IRevisionPreview preview, CancellationToken cancellation)
    {
      var getContentAction = new GetVersionFileContentResultAction(mStorageProvider,
         new GetVersionFileContentResultActionParams(item.Guid, preview.ThumbnailHash, preview.StorageLocation, cancellation));

      return await getContentAction.ExecuteAsync().ConfigureAwait(false);
    }

    public async Task<DownloadVersionFileContentResult> GetPreviewThumbnailContentAsync(IBaseItem item, IRevisionPreview preview, CancellationToken cancellation)
    {
      if (mPreviewDownloadsDirectoryPath.IsNullOrEmpty())
        return Connecter.Model.Items.DownloadVersionFileContentResult.VersionDownloadsDirectoryNotSet();

      // A thumbnail without a hash or format is reported as Failed here, not as "not available".
      if (preview.ThumbnailHash == null || preview.ThumbnailFormat.IsNullOrEmpty())
        return Connecter.Model.Items.DownloadVersionFileContentResult.Failed();

      return await DownloadPreviewContentAsync(item.Guid, preview.ThumbnailHash, preview.ThumbnailFormat, preview.StorageLocation, mPreviewDownloadsDirectoryPath, cancellation).ConfigureAwait(false);
    }

    public async Task<ReviewVersionsResult> ReviewRevisionsAsync(IBaseItem item, IEnumerable<IRevisionDetails> revisions)
    {
      // Review downloads go under VersionDownloadsDirectoryPath, a different root from the preview
      // downloads directory checked above.
      if (VersionDownloadsDirectoryPath.IsNullOrEmpty())
        return ReviewVersionsResult.VersionDownloadsDirectoryNotSet();

      return await new ReviewVersionAction(mFileSystem, mStorageProvider, mCurrentStateService, mBatchExecutor,
      new ReviewVersionActionParams(item, revisions, VersionDownloadsDirectoryPath)).ExecuteAsync().ConfigureAwait(false);
    }

    public async Task RemoveFromVersionControlAsync(IEnumerable<IBaseItem> items)
    {
      // Builds one removal action per item and runs them all as a single batch; an empty sequence
      // yields an empty batch.
      var actions = new List<VersionControlItemAction>();

      foreach (var item in items)
      {
        var removeAction = new RemoveFromVersionControlAction(mFileSystem, mStorageProvider, mTransactionManager,
          mWorkspaceServiceProvider, new RemoveFromVersionControlActionParams(item, VersionDownloadsDirectoryPath));
        
        actions.Add(removeAction);
      }

      await mBatchExecutor.ExecuteAsync(actions).ConfigureAwait(false);
    }

    public async Task RemoveVariantAsync(IBaseItem item, IVersionVariant variant)
    {
      var removeVariantAction = new RemoveVariantAction(mStorageProvider, mTransactionManager,
          mWorkspaceServiceProvider, new RemoveVariantActionParams(item, variant));

      // Even a single variant removal goes through the batch executor instead of being run
      // directly.
      await mBatchExecutor.ExecuteAsync(removeVariantAction).ConfigureAwait(false);
    }
  }
}
