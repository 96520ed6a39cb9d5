/*
 * Uploads an item's preview images to the preview storage of one web catalog and reports a result
 * per image. UploadPreviewsAsync handles the custom image previews first and then the native
 * preview, and combines both outcomes into one result for the item. The UnavailableImagesStrategy
 * passed in decides whether an unavailable image is recorded as a failure or replaced by a
 * placeholder bitmap built from resource bytes. Every upload goes through the shared storage,
 * manager and metadata generator and targets the catalog Guid fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using St = Connecter.Teamwork.Model.Properties.Resources;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal class ItemPreviewsUploader
    {
        private readonly IPreviewsStorage mPreviewsStorage;
        private readonly IItemPreviewsManager mItemPreviewsManager;
        private readonly PreviewMetadataGenerator mPreviewMetadataGenerator;
        /// <summary>
        /// Every upload made by this instance is sent under this catalog Guid, together with the
        /// Guid of the item or asset.
        /// </summary>
        private readonly Guid mWebCatalogGuid;

        public ItemPreviewsUploader(
            IPreviewsStorage previewsStorage,
            IItemPreviewsManager itemPreviewsManager,
            PreviewMetadataGenerator previewMetadataGenerator,
            Guid webCatalogGuid)
        {
            mPreviewsStorage = previewsStorage;
            mItemPreviewsManager = itemPreviewsManager;
            mPreviewMetadataGenerator = previewMetadataGenerator;
            mWebCatalogGuid = webCatalogGuid;
        }

        /// <summary>
        /// Exceptions thrown by either step, including cancellation, reach the caller, and no
        /// partial result is returned.
        /// </summary>
        public async Task<ItemPreviewsUploadResult> UploadPreviewsAsync(
            IBaseItem item, 
            UnavailableImagesStrategy unavailableImagesStrategy,
            CancellationToken cancellation)
        {
            var customPreviewsResults = await UploadCustomPreviewsAsync(item, unavailableImagesStrategy, cancellation).ConfigureAwait(false);

            cancellation.ThrowIfCancellationRequested();

            var nativePreviewResult = await UploadNativePreviewAsync(item, unavailableImagesStrategy, cancellation).ConfigureAwait(false);

            cancellation.ThrowIfCancellationRequested();

            return new ItemPreviewsUploadResult(item.Guid, nativePreviewResult, customPreviewsResults);
        }

        public async Task<IEnumerable<CustomPreviewUploadResult>> UploadCustomPreviewsAsync(
            IBaseItem item,
            UnavailableImagesStrategy unavailableImagesStrategy,
            CancellationToken cancellation)
        {
            // The previews are loaded only when PreviewsState lacks CustomPreviewsLoaded, so a
            // later call on the same item skips the load. GetCustomImagePreviews is read only
            // after that load has finished.
            if (!item.PreviewsState.HasFlag(ItemPreviewsState.CustomPreviewsLoaded))
            {
                await mItemPreviewsManager.LoadItemPreviewsAsync(
                    item,
                    NativePreviewLoadOptions.DoNotInitialize,
                    cancellation).ConfigureAwait(false);
            }

            // Proceed with custom image previews
            return await UploadCustomImagePreviewsAsync(
               item.Guid,
               item.GetCustomImagePreviews(),
               unavailableImagesStrategy,
               cancellation).ConfigureAwait(false);
        }

        public async Task<NativePreviewUploadResult> UploadNativePreviewAsync(
            IBaseItem item, 
            UnavailableImagesStrategy unavailableImagesStrategy,
            CancellationToken cancellation)
        {
            // Full-size resolutions the reader cannot handle are replaced by the
            // thumbnail by the reader itself, so only a Missing status still depends on the caller's
            // strategy.
            var readPreviewResult = await mItemPreviewsManager.ReadNativePreviewAsync(
                item,
                UnsupportedFullSizeResolutionStrategy.ProvideThumbnailInstead,
                cancellation).ConfigureAwait(false);

            // NotAvailable and FileContentNotAvailableOnDisk are both reported as Skipped whatever
            // the strategy, so neither is counted as a failure.
            if(readPreviewResult.Status == ReadNativePreviewStatus.NotAvailable)
            {
                return NativePreviewUploadResult.Skipped(item.Guid);
            }

            if(readPreviewResult.Status == ReadNativePreviewStatus.FileContentNotAvailableOnDisk)
            {
                return NativePreviewUploadResult.Skipped(item.Guid);
            }

            // A Missing preview under Fail is returned as a failure without an exception and
            // without calling storage.
            if(readPreviewResult.Status == ReadNativePreviewStatus.Missing 
                && unavailableImagesStrategy == UnavailableImagesStrategy.Fail)
            {
                return NativePreviewUploadResult.Failed(item.Guid, ErrorCode.MissingPreview, null);
            }

            // The metadata stays Empty when a placeholder is uploaded, or when the generator does
            // not report Found.
            var metadata = ImageMetadata.Empty;
            var details = ItemPreviewDetails.NativePreview(item.FilePath);

            var thumbnail = readPreviewResult.Thumbnail;
            var fullSizePreview = readPreviewResult.FullSizePreview;
            if (readPreviewResult.Status == ReadNativePreviewStatus.Missing &&
                unavailableImagesStrategy == UnavailableImagesStrategy.ReplaceImage)
            {
                // The same placeholder bitmap is uploaded as both the thumbnail and the full-size
                // image.
                var imageUnavailableImage = CreateUnavailableImageReplacement();
                thumbnail = imageUnavailableImage;
                fullSizePreview = imageUnavailableImage;
            }
            else
            {
                // This branch covers the statuses that were read, and also Missing under a
                // strategy other than Fail or ReplaceImage. It needs item.NativePreview for the
                // metadata, and it throws with the preview states included in the message for
                // diagnosis.
                if (item.NativePreview == null)
                {
                    throw new InvalidOperationException(
                        $"Native preview should not be null: previews state: {item.PreviewsState}, nativePreviewState {item.NativePreviewState}, " +
                        $"readPreviewResult.IsMissing {readPreviewResult.Status}");
                }

                // If metadata cannot be generated, the upload is not stopped and goes ahead with
                // empty metadata.
                var generatePreviewMetadataResult = mPreviewMetadataGenerator.GenerateMetadata(item.NativePreview);
                if (generatePreviewMetadataResult.ImageStatus == PreviewImageStatus.Found)
                {
                    metadata = generatePreviewMetadataResult.ImageMetadata;
                }
            }

            // This is the last cancellation point before the storage call. From here on, only the
            // storage's own use of the token can stop the upload.
            cancellation.ThrowIfCancellationRequested();

            // Exceptions from storage are not caught here, so they propagate out of
            // UploadPreviewsAsync rather than becoming a failed result.
            var links = await mPreviewsStorage.UploadAsync(
                mWebCatalogGuid,
                item.Guid,
                details,
                thumbnail,
                fullSizePreview,
                metadata,
                cancellation).ConfigureAwait(false);

            return NativePreviewUploadResult.Successful(item.Guid, links);
        }

        /// <summary>
        /// Each preview adds exactly one entry to the list, in input order. An empty sequence gives
        /// an empty list, and cancellation is checked before each preview.
        /// </summary>
        public async Task<IEnumerable<CustomPreviewUploadResult>> UploadCustomImagePreviewsAsync(
            Guid assetGuid,
            IEnumerable<ICustomImagePreview> previews,
            UnavailableImagesStrategy unavailableImagesStrategy,
            CancellationToken cancellation)
        {
            var customResults = new List<CustomPreviewUploadResult>();

            foreach (var customImagePreview in previews)
            {
                cancellation.ThrowIfCancellationRequested();

                // Metadata is generated before any image is read, so its ImageStatus works as the
                // availability check for the preview.
                var generateMetadataResult = mPreviewMetadataGenerator.GenerateMetadata(customImagePreview);
                if (generateMetadataResult.ImageStatus == PreviewImageStatus.Found)
                {
                    var metadata = generateMetadataResult.ImageMetadata;
                    var customResult = await UploadCustomPreviewAsync(
                        assetGuid, 
                        customImagePreview, 
                        metadata, 
                        unavailableImagesStrategy,
                        cancellation).ConfigureAwait(false);

                    customResults.Add(customResult);
                }
                else
                {
                    // Under ReplaceImage, an unavailable preview is never read. The placeholder is
                    // uploaded directly with empty metadata and is recorded as Successful.
                    if (unavailableImagesStrategy == UnavailableImagesStrategy.ReplaceImage)
                    {
                        var imageUnavailableImage = CreateUnavailableImageReplacement();
                        var links = await mPreviewsStorage.UploadAsync(
                            mWebCatalogGuid,
                            assetGuid,
                            customImagePreview.GetDetails(),
                            imageUnavailableImage,
                            imageUnavailableImage,
                            ImageMetadata.Empty,
                            cancellation).ConfigureAwait(false);

                        customResults.Add(
                            CustomPreviewUploadResult.Successful(
                                assetGuid,
                                customImagePreview,
                                links));
                    }
                    else
                    {
                        // Any unavailable status other than Missing is reported as PreviewNotReadable,
                        // together with the generator's exception.
                        var errorCode = generateMetadataResult.ImageStatus == PreviewImageStatus.Missing
                            ? ErrorCode.MissingPreview
                            : ErrorCode.PreviewNotReadable;

                        customResults.Add(
                            CustomPreviewUploadResult.Failed(assetGuid, customImagePreview, errorCode, generateMetadataResult.Exception));
                    }
                }
            }

            return customResults;
        }

        public async Task<CustomPreviewUploadResult> UploadCustomPreviewAsync(
            Guid assetGuid, 
            ICustomImagePreview preview,
            ImageMetadata metadata,
            UnavailableImagesStrategy unavailableImagesStrategy,
            CancellationToken cancellation)
        {
            // Either the catch block or the images branch below fills this result, and the
            // ReplaceImage step may then overwrite it.
            CustomPreviewUploadResult customResult = null;

            GetPreviewImagesResult images = null;
            try
            {
                // UnsupportedFullSizeResolutionStrategy.None is used here, unlike the native path,
                // so unsupported sizes surface as failures that the ReplaceImage branch below can
                // still turn into a placeholder.
                images = await mItemPreviewsManager.GetPreviewImagesAsync(
                    preview,
                    UnsupportedFullSizeResolutionStrategy.None,
                    cancellation).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // An IOException, including FileNotFoundException, counts as a missing preview.
                // Any other exception is recorded as Other, and in both cases the exception is
                // kept with the result.
                var errorCode = ErrorCode.Other;

                if(e is System.IO.FileNotFoundException || e is System.IO.IOException)
                {
                    errorCode = ErrorCode.MissingPreview;
                }

                customResult = CustomPreviewUploadResult.Failed(assetGuid, preview, errorCode, e);
            }

            if (images != null)
            {
                // A missing image here is a failure with no exception attached, so the
                // ReplaceImage step can still replace it.
                if (images.IsImageMissing)
                {
                    customResult = CustomPreviewUploadResult.Failed(assetGuid, preview, ErrorCode.MissingPreview, null);
                }
                else
                {
                    var thumbnail = images.ThumbnailImage;
                    var fullSizePreview = images.FullSizeImage;

                    // Cancellation is checked after the images are read but before the upload, so
                    // a cancelled call reads images without sending them.
                    cancellation.ThrowIfCancellationRequested();

                    var links = await mPreviewsStorage.UploadAsync(
                        mWebCatalogGuid,
                        assetGuid,
                        preview.GetDetails(),
                        thumbnail,
                        fullSizePreview,
                        metadata,
                        cancellation).ConfigureAwait(false);

                    customResult = CustomPreviewUploadResult.Successful(assetGuid, preview, links);
                }
            }

            // Under ReplaceImage, every failure from either path gets a second chance: the
            // placeholder is uploaded with empty metadata and the result is overwritten as
            // Successful. Under that strategy, this method reports a failure only if an exception
            // escapes the upload.
            if (customResult.HasFailed && unavailableImagesStrategy == UnavailableImagesStrategy.ReplaceImage)
            {
                cancellation.ThrowIfCancellationRequested();

                var imageUnavailableImage = CreateUnavailableImageReplacement();
                var links = await mPreviewsStorage.UploadAsync(
                    mWebCatalogGuid,
                    assetGuid,
                    preview.GetDetails(),
                    imageUnavailableImage,
                    imageUnavailableImage,
                    ImageMetadata.Empty,
                    cancellation).ConfigureAwait(false);

                customResult = CustomPreviewUploadResult.Successful(assetGuid, preview, links);
            }

            return customResult;
        }

        private BitmapSource CreateUnavailableImageReplacement()
        {
            // A new BitmapSource is decoded from the resource bytes on each call, so each
            // placeholder upload gets its own instance.
            return BitmapSourceFactory.FromBytes(St.ImageUnavailable);
        }
    }
}
