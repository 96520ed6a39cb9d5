/*
 * Uploads the changed previews of one item to the preview storage of one web catalog. ExecuteAsync
 * loads the item's previews, handles each custom image preview in turn, then the native preview,
 * and returns all outcomes in one result. For each preview, metadata is generated from the local
 * image and compared with the metadata already stored. If nothing is stored, the preview is fully
 * uploaded; otherwise PreviewImageUpdatePolicy chooses a full upload, an update of only the
 * updated-at value, or no action. The item, catalog Guid and cancellation token are fixed per
 * instance and shared by every storage call.
 */
using sybelio.Collections;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using Connecter.Model;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
  internal class UploadChangedPreviewsAction
  {
    private readonly IPreviewsStorage mPreviewsStorage;
    private readonly IItemPreviewsManager mItemPreviewsManager;
    /// <summary>
    /// Built in the constructor from the same storage, manager, generator and catalog Guid, so
    /// custom uploads go to the same catalog as the native preview and metadata writes.
    /// </summary>
    private readonly ItemPreviewsUploader mPreviewsUploader;
    private readonly PreviewMetadataGenerator mPreviewMetadataGenerator;

    private readonly IBaseItem mItem;
    private readonly Guid mWebCatalogGuid;
    private readonly CancellationToken mCancellation;

    public UploadChangedPreviewsAction(
      IPreviewsStorage previewsStorage,
      IItemPreviewsManager itemPreviewsManager,
      PreviewMetadataGenerator previewMetadataGenerator,
      UploadChangedPreviewsActionParams prms)
    {
      mPreviewsStorage = previewsStorage;
      mItemPreviewsManager = itemPreviewsManager;
      mPreviewMetadataGenerator = previewMetadataGenerator;
      mItem = prms.Item;
      mWebCatalogGuid = prms.WebCatalogGuid;
      mCancellation = prms.Cancellation;
      mPreviewsUploader = new ItemPreviewsUploader(mPreviewsStorage, mItemPreviewsManager, previewMetadataGenerator, mWebCatalogGuid);
    }

    /// <summary>
    /// Runs strictly in sequence: custom previews first, then the native preview. Nothing runs in
    /// parallel, so a cancellation or exception in the custom step stops the native step.
    /// </summary>
    public async Task<ItemPreviewsUploadResult> ExecuteAsync()
    {
      // Loading is skipped when the item reports no previews. Otherwise previews are loaded with
      // DoNotInitialize before any metadata is generated from them.
      if (mItem.PreviewsState != ItemPreviewsState.NotAvailable)
      {
        await mItemPreviewsManager
          .LoadItemPreviewsAsync(mItem, NativePreviewLoadOptions.DoNotInitialize, mCancellation)
          .ConfigureAwait(false);
      }

      var customPreviewResults = await UploadCustomPreviewsAsync().ConfigureAwait(false);
      var nativePreviewResult = await UploadNativePreviewAsync().ConfigureAwait(false);

      return new ItemPreviewsUploadResult(mItem.Guid, nativePreviewResult, customPreviewResults);
    }

    private async Task<NativePreviewUploadResult> UploadNativePreviewAsync()
    {
      // Skipped is the default. It is also the result when the policy returns an action other than
      // FullUpdate or UpdatedAtAttributeOnly.
      var result = NativePreviewUploadResult.Skipped(mItem.Guid);

      // An item-level NotAvailable state is a MissingPreview failure and is decided without a
      // read. A NotAvailable status from the read itself, checked below, only counts as skipped.
      if (mItem.NativePreviewState == NativePreviewState.NotAvailable)
      {
        result =  NativePreviewUploadResult.Failed(mItem.Guid, ErrorCode.MissingPreview);
      }
      else
      {
        var readResult =  await mItemPreviewsManager
          .ReadNativePreviewAsync(mItem, UnsupportedFullSizeResolutionStrategy.None, mCancellation)
          .ConfigureAwait(false);

        if (readResult.Status == ReadNativePreviewStatus.NotAvailable)
        {
          result = NativePreviewUploadResult.Skipped(mItem.Guid);
        }
        else if (readResult.Status == ReadNativePreviewStatus.FileContentNotAvailableOnDisk)
        {
          // A file whose content is not on disk is reported as skipped; a cancelled read throws.
          result = NativePreviewUploadResult.Skipped(mItem.Guid);
        }
        else if (readResult.Status == ReadNativePreviewStatus.Missing)
        {
          result = NativePreviewUploadResult.Failed(mItem.Guid, ErrorCode.MissingPreview);
        }
        else
        {
          var generateMetadataResult = mPreviewMetadataGenerator.GenerateMetadata(mItem.NativePreview);
          // Returns directly instead of assigning result. Missing maps to MissingPreview and any
          // other non-Found status maps to PreviewNotReadable.
          if (generateMetadataResult.ImageStatus != PreviewImageStatus.Found)
          {
            return NativePreviewUploadResult.Failed(
              mItem.Guid,
              generateMetadataResult.ImageStatus == PreviewImageStatus.Missing ? ErrorCode.MissingPreview : ErrorCode.PreviewNotReadable);
          }

          var currentMetadata = generateMetadataResult.ImageMetadata;
          var metadata = await mPreviewsStorage
            .GetMetadataAsync(mWebCatalogGuid, mItem.Guid, mItem.NativePreview.GetDetails())
            .ConfigureAwait(false);

          // A null from storage means the catalog has no metadata for this preview yet, so the
          // policy is not consulted and a full upload follows.
          var updateAction = metadata == null ? PreviewUpdateAction.FullUpdate : PreviewImageUpdatePolicy.Evaluate(currentMetadata, metadata);

          if (updateAction == PreviewUpdateAction.FullUpdate)
          {
            result = await UpdateNativePreviewAsync(readResult, currentMetadata).ConfigureAwait(false);
          }
          else if (updateAction == PreviewUpdateAction.UpdatedAtAttributeOnly)
          {
            // Only the stored UpdatedAt is replaced with the local one; all other stored metadata
            // is kept and no image data is sent. The outcome is still reported as Skipped.
            var updatedMetadata = metadata.WithUpdatedAt(currentMetadata.UpdatedAt);
            await UploadMetadataAsync(mItem.NativePreview, updatedMetadata).ConfigureAwait(false);
            result = NativePreviewUploadResult.Skipped(mItem.Guid);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Cancellation is checked before each preview, so a cancel stops the loop between previews.
    /// The list gets entries only for full uploads and failures; previews that need no upload or
    /// only a metadata write add nothing.
    /// </summary>
    private async Task<IEnumerable<CustomPreviewUploadResult>> UploadCustomPreviewsAsync()
    {
      var results = new List<CustomPreviewUploadResult>();
      foreach (var customPreview in mItem.GetCustomImagePreviews())
      {
        mCancellation.ThrowIfCancellationRequested();
        await UploadCustomPreviewAsync(customPreview, results).ConfigureAwait(false);
      }

      return results;
    }

    /// <summary>
    /// Appends any outcome to the caller's list instead of returning it, so one list gathers the
    /// results of all custom previews.
    /// </summary>
    private async Task UploadCustomPreviewAsync(ICustomImagePreview customPreview, List<CustomPreviewUploadResult> results)
    {
      var generateMetadataResult = mPreviewMetadataGenerator.GenerateMetadata(customPreview);

      if (generateMetadataResult.ImageStatus == PreviewImageStatus.Found)
      {
        var currentMetadata = generateMetadataResult.ImageMetadata;
        var metadata = await mPreviewsStorage
            .GetMetadataAsync(mWebCatalogGuid, mItem.Guid, customPreview.GetDetails())
            .ConfigureAwait(false);

        var updateAction = metadata == null ? PreviewUpdateAction.FullUpdate : PreviewImageUpdatePolicy.Evaluate(currentMetadata, metadata);

        if (updateAction == PreviewUpdateAction.FullUpdate)
        {
          var result = await mPreviewsUploader
            .UploadCustomPreviewAsync(
              mItem.Guid,
              customPreview,
              currentMetadata,
              UnavailableImagesStrategy.None,
              mCancellation).ConfigureAwait(false);

          results.Add(result);
        }
        else if (updateAction == PreviewUpdateAction.UpdatedAtAttributeOnly)
        {
          var updatedMetadata = metadata.WithUpdatedAt(currentMetadata.UpdatedAt);
          await UploadMetadataAsync(customPreview, updatedMetadata).ConfigureAwait(false);
        }
      }
      else
      {
        // Every non-Ok status other than Missing is recorded as PreviewNotReadable.
        results.Add(
          CustomPreviewUploadResult.Failed(
            mItem.Guid,
            customPreview,
            generateMetadataResult.ImageStatus == PreviewImageStatus.Missing ? ErrorCode.MissingPreview : ErrorCode.PreviewNotReadable));
      }
    }

    /// <summary>
    /// Writes metadata only. It is used by both the native and custom paths when only UpdatedAt has
    /// changed.
    /// </summary>
    private async Task UploadMetadataAsync(IItemPreview preview, ImageMetadata metadata)
    {
      await mPreviewsStorage
        .UploadMetadataAsync(
          mWebCatalogGuid,
          mItem.Guid,
          preview.GetDetails(),
          metadata,
          mCancellation).ConfigureAwait(false);
    }

    /// <summary>
    /// Sends the thumbnail and full-size image from the earlier read, together with the freshly
    /// generated metadata, in one storage call. The links that storage returns are placed in the
    /// Successful result.
    /// </summary>
    private async Task<NativePreviewUploadResult> UpdateNativePreviewAsync(
      ReadNativePreviewResult readResult,
      ImageMetadata currentMetadata)
    {
      var thumb = readResult.Thumbnail;
      var fullSizePreview = readResult.FullSizePreview;

      var links = await mPreviewsStorage.UploadAsync(
        mWebCatalogGuid,
        mItem.Guid,
        mItem.NativePreview.GetDetails(),
        thumb,
        fullSizePreview,
        currentMetadata,
        mCancellation).ConfigureAwait(false);

      return NativePreviewUploadResult.Successful(mItem.Guid, links);
    }
  }
}
