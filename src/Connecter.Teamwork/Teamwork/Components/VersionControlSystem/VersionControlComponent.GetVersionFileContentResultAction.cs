/*
 * Fetches one stored content blob for an item, addressed by its content hash and storage location
 * with the preview storage options, and turns the outcome into a GetVersionFileContentResult.
 * ExecuteAsync wraps DownloadPreviewAsync so that a cancellation becomes a Cancelled result and
 * any other exception is logged and reported as Failed. All inputs, including the cancellation
 * token, come from the params object given at construction.
 */
using Connecter.Model.Items;
using sybelio;
using sybelio.Diagnostics;
using System;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
  internal class GetVersionFileContentResultAction
  {
    #region Fields

    private readonly IStorageProvider mStorageProvider;
    private readonly GetVersionFileContentResultActionParams mParams;
    #endregion

    #region Constructor

    public GetVersionFileContentResultAction(
      IStorageProvider storageProvider,
      GetVersionFileContentResultActionParams prms)
    {
      mStorageProvider = storageProvider;
      mParams = prms;
    }
    #endregion Constructor

    #region Public Methods
    public async Task<GetVersionFileContentResult> ExecuteAsync()
    {
      GetVersionFileContentResult versionFileContentResult = null;

      try
      {
        versionFileContentResult = await DownloadPreviewAsync().ConfigureAwait(false);
      }
      catch (OperationCanceledException)
      {
        // This catch sits before the general one so that a cancellation is not logged as an error.
        versionFileContentResult = GetVersionFileContentResult.Cancelled();
      }
      catch (Exception ex)
      {
        Log.Error(ex, "Error while download preview content");
        versionFileContentResult = GetVersionFileContentResult.Failed();
      }

      return versionFileContentResult;
    }
    #endregion

    #region Methods

    private async Task<GetVersionFileContentResult> DownloadPreviewAsync()
    {
      DownloadFileContentResult fileContent = await mStorageProvider
          .GetContentAsync(
            mParams.ItemGuid,
            mParams.ContentHash,
            ContentStoragePolicy.PreviewStorageOptions,
            mParams.StorageLocation)
          .ConfigureAwait(false);

      // The token is not passed to GetContentAsync and is checked only after the download returns.
      // A cancelled request therefore still waits for the download, then throws, and ExecuteAsync
      // maps that to Cancelled, discarding the content.
      mParams.Cancellation.ThrowIfCancellationRequested();

      switch (fileContent.Status)
      {
        case DownloadFileContentStatus.Successful:
          return GetVersionFileContentResult.Successful(fileContent.FileContent);
        // Missing content has its own result, separate from Failed.
        case DownloadFileContentStatus.ContentNotFound:
          return GetVersionFileContentResult.WithMissingContent();
        // Any status other than Successful or ContentNotFound is reported as Failed.
        default:
          return GetVersionFileContentResult.Failed();
      }
    }

    #endregion
  }
}
