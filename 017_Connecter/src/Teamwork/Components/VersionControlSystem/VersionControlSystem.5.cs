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
    private async Task<CustomVersionPreviewSource> GetCustomVersionPreviewSourceAsync(FilePath customPreviewFilePath)
    {
      return await new GetCustomVersionPreviewSourceAction(mFileSystem, mPreviewsGenerator, new GetCustomVersionPreviewSourceActionParams(customPreviewFilePath)).ExecuteAsync().ConfigureAwait(false);
    }

    public async Task<GetVersionFileContentResult> GetVersionFileContentResult(IBaseItem item, IRevisionPreview preview, CancellationToken cancellation)
    {
      var getContentAction = new GetVersionFileContentResultAction(mStorageProvider,
        new GetVersionFileContentResultActionParams(item.Guid, preview.Hash, preview.StorageLocation, cancellation));

      return await getContentAction.ExecuteAsync().ConfigureAwait(false);
    }

    public async Task<DownloadVersionFileContentResult> DownloadVersionFileContentResult(IBaseItem item, IRevisionPreview preview,
      CancellationToken cancellation)
    {
      // Fails early when no downloads directory is configured, before any action is built.
      if (mPreviewDownloadsDirectoryPath.IsNullOrEmpty())
        return Connecter.Model.Items.DownloadVersionFileContentResult.VersionDownloadsDirectoryNotSet();

      var getContentAction = new DownloadPreviewContentAction(mFileSystem, mStorageProvider,
        new DownloadPreviewContentActionParams(item.Guid, preview.Hash, preview.PreviewFormat.IsNotNullOrEmpty() ? preview.PreviewFormat : preview.FileName.Extension, preview.StorageLocation,
          mPreviewDownloadsDirectoryPath, cancellation));

      return await getContentAction.ExecuteAsync().ConfigureAwait(false);
    }

    public async Task<GetVersionFileContentResult> GetThumbnailContentResult(IBaseItem item, IRevisionPreview preview, CancellationToken cancellation)
    {
      var getContentAction = new GetVersionFileContentResultAction(mStorageProvider,
         new GetVersionFileContentResultActionParams(item.Guid, preview.ThumbnailHash, preview.StorageLocation, cancellation));

      return await getContentAction.ExecuteAsync().ConfigureAwait(false);
    }

    public async Task<DownloadVersionFileContentResult> DownloadThumbnailContentResult(IBaseItem item, IRevisionPreview preview, CancellationToken cancellation)
    {
      if (mPreviewDownloadsDirectoryPath.IsNullOrEmpty())
        return Connecter.Model.Items.DownloadVersionFileContentResult.VersionDownloadsDirectoryNotSet();

      // A thumbnail needs both a hash and a format; without either one the request fails instead
      // of reporting "not available".
      if (preview.ThumbnailHash == null || preview.ThumbnailFormat.IsNullOrEmpty())
        return Connecter.Model.Items.DownloadVersionFileContentResult.Failed();

      var getContentAction = new DownloadPreviewContentAction(mFileSystem, mStorageProvider,
        new DownloadPreviewContentActionParams(item.Guid, preview.ThumbnailHash, preview.ThumbnailFormat, preview.StorageLocation, mPreviewDownloadsDirectoryPath, cancellation));

      return await getContentAction.ExecuteAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// Reviewing needs the version downloads directory, because the main preview is downloaded
    /// there.
    /// </summary>
    public async Task<ReviewVersionsResult> ReviewVersion(IBaseItem item, IEnumerable<IRevisionDetails> revisions)
    {
      if (VersionDownloadsDirectoryPath.IsNullOrEmpty())
        return ReviewVersionsResult.VersionDownloadsDirectoryNotSet();

      return await new ReviewVersionAction(mFileSystem, mStorageProvider, mCurrentStateService, mBatchExecutor,
      new ReviewVersionActionParams(item, revisions, VersionDownloadsDirectoryPath)).ExecuteAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// One removal action per item, all run as a single batch; an empty sequence runs an empty
    /// batch.
    /// </summary>
    public async Task RemovedFromVersionControl(IEnumerable<IBaseItem> items)
    {
      var actions = new List<VersionControlItemAction>();

      foreach (var item in items)
      {
        var removeAction = new RemoveFromVersionControlAction(mFileSystem, mStorageProvider, mTransactionManager,
          mWorkspaceServiceProvider, new RemoveFromVersionControlActionParams(item, VersionDownloadsDirectoryPath));
        
        actions.Add(removeAction);
      }

      await mBatchExecutor.ExecuteAsync(actions).ConfigureAwait(false);
    }

    public async Task RemoveVariant(IBaseItem item, IVersionVariant variant)
    {
      var removeVariantAction = new RemoveVariantAction(mStorageProvider, mTransactionManager,
          mWorkspaceServiceProvider, new RemoveVariantActionParams(item, variant));

      await mBatchExecutor.ExecuteAsync(removeVariantAction).ConfigureAwait(false);
    }

    /// <summary>
    /// Looks up the version by item ID and version number, then adds a comment published under the
    /// current user's Guid and name, all within one workspace command.
    /// </summary>
    public async Task AddCommentToVersion(IBaseItem item, IVersionDetails versionDetails, string text)
    {
      await ((IWorkspaceRelatedDataAccessFactory)mWorkspaceServiceProvider.DataAccessFactory()).ExecuteCommandAsync((Action<IWorkspaceCommandContext>)(cmdCtx =>
      {
        VersionEntity version = cmdCtx.ItemVersionProvider().GetVersion(item.ID, versionDetails.VersionNumber);
        cmdCtx.ItemVersionCommentsProvider().Add(version.CreateComment(new VersionPublisher(this.User.Guid, this.User.Name), text));
      })).ConfigureAwait(false);
    }
  }
}
