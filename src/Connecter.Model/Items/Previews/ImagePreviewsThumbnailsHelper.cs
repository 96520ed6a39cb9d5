/*
 * Resolves thumbnail bitmaps for image previews by choosing among the in-memory previews cache,
 * stored thumbnail bytes and fresh generation. Custom previews stored in the workspace go from the
 * memory cache to the stored bytes, which are checked against the size setting, and then to the
 * item preview images provider, whose result is cached and persisted. Custom previews outside the
 * workspace and native previews are resolved by file path through per-call action objects. The
 * injected dependencies are shared by every call, and the maximum thumbnail size is read from the
 * settings at each use.
 */
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using sybelio.IO;
using sybelio.Presentation.WPF.Media;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Connecter.Model.Items.Previews
{
    internal class ImagePreviewsThumbnailsHelper
    {
        /// <summary>
        /// Pixel tolerance passed to IsCloseTo when comparing a stored thumbnail's dimensions with
        /// the configured maximum size.
        /// </summary>
        private const int ThumbnailSizeThreshold = 2;

        private readonly IFileSystem mFileSystem;
        private readonly ISettingsManager mSettingsManager;
        private readonly IItemPreviewsCache mPreviewsCache;
        private readonly IPreviewsGenerator mPreviewsGenerator;
        private readonly ICachedPreviewsDataProvider mCachedPreviewsDataProvider;
        private readonly IItemPreviewImagesDataProvider mItemPreviewImagesDataProvider;
        /// <summary>
        /// Forwarded unchanged to both the native-generation action and the cache-or-generate
        /// action.
        /// </summary>
        private readonly ThumbnailGenerationFlags mThumbnailGenerationFlags;

        public ImagePreviewsThumbnailsHelper(IFileSystem fileSystem,
            ISettingsManager settingsManager,
            IItemPreviewsCache previewsCache,
            IPreviewsGenerator previewsGenerator,
            ICachedPreviewsDataProvider cachedPreviewsDataProvider,
            IItemPreviewImagesDataProvider itemPreviewImagesDataProvider,
            ThumbnailGenerationFlags thumbnailGenerationFlags)
        {
            mFileSystem = fileSystem;
            mPreviewsCache = previewsCache;
            mSettingsManager = settingsManager;
            mPreviewsGenerator = previewsGenerator;
            mCachedPreviewsDataProvider = cachedPreviewsDataProvider;
            mItemPreviewImagesDataProvider = itemPreviewImagesDataProvider;
            mThumbnailGenerationFlags = thumbnailGenerationFlags;
        }

        public async Task<ImageResult> GetPreviewThumbnailAsync(IImagePreview preview, CancellationToken cancellation)
        {
            if (preview is CustomImagePreview customImagePreview)
            {
                BitmapSource cachedThumbnail = null;
                // Only used cached thumbnail when it can be stored in workspace
                if (customImagePreview.IsImageStoredInWorkspace && mPreviewsCache.TryGetThumbnail(preview, out cachedThumbnail))
                    return new ImageResult(cachedThumbnail);

                return await GetCustomPreviewThumbnailAsync(customImagePreview, cancellation).ConfigureAwait(false);
            }

            // Any preview that is not a CustomImagePreview must be a NativeImagePreview; anything
            // else makes this cast throw InvalidCastException.
            var nativePreview = (NativeImagePreview)preview;
            return await GetFromCacheOrGenerateThumbnailAsync(nativePreview.FilePath, cancellation).ConfigureAwait(false);
        }

        public async Task<ImageResult> GetCustomPreviewThumbnailAsync(CustomImagePreview preview, CancellationToken cancellation)
        {
            // Outside the workspace, the preview's file path is the key: an existing file cache is
            // reused, and otherwise a native preview is generated.
            if (preview.IsImageStoredInWorkspace == false)
            {
                bool hasCacheForFile = await mCachedPreviewsDataProvider.HasCachePreviewForFileWithPath(preview.FilePath, cancellation).ConfigureAwait(false);
                if (hasCacheForFile == true)
                {
                    ImageResult cachedResult = await GetFromCacheOrGenerateThumbnailAsync(preview.FilePath, cancellation).ConfigureAwait(false);
                    // A null image is still returned, but it is not put into the memory cache.
                    if (cachedResult.Image != null)
                        mPreviewsCache.AddOrUpdateThumbnail(preview, cachedResult.Image);
                    return new ImageResult(cachedResult.Image);
                }

                // This branch adds nothing to mPreviewsCache itself and returns only the generated
                // Bitmap.
                GenerateNativePreviewResult result = await GenerateNativePreviewAsync(preview.FilePath, cancellation).ConfigureAwait(false);
                return new ImageResult(result.Bitmap);
            }

            byte[] imageData = await mCachedPreviewsDataProvider.GetImagePreviewThumbnailAsync(preview, cancellation).ConfigureAwait(false);
            // Cancellation is checked after the fetch and before the stored bytes are decoded.
            cancellation.ThrowIfCancellationRequested();

            // If there is a thumbnail, but doesn't need to get regenerated, return existing thumbnail
            if (imageData != null)
            {
                BitmapImage bitmap = BitmapUtil.ReadImage(imageData);
                int maxThumbSize = mSettingsManager.ItemThumbnailsMaxSize;
                // A stored thumbnail is served only when the size check says it can be kept;
                // otherwise execution falls through to regeneration.
                if (ShouldRegeneratePreviewThumbnail(preview, bitmap, maxThumbSize) == false)
                {
                    // Add thumbnail to cache
                    mPreviewsCache.AddOrUpdateThumbnail(preview, bitmap);
                    return new ImageResult(bitmap);
                }
            }

            // If there is no thumbnail or it needs to get regenerated
            BitmapSource resultPreview = await mItemPreviewImagesDataProvider.GetThumbnailAsync(preview, cancellation).ConfigureAwait(false);
            // A null result from the provider is returned as is, with nothing cached or persisted.
            if (resultPreview != null)
            {
                // Add thumbnail to cache
                mPreviewsCache.AddOrUpdateThumbnail(preview, resultPreview);

                // The bytes are persisted with the preview's original width and height, so the
                // next call finds them when it reads the stored thumbnail.
                imageData = resultPreview.GetImageData();
                mCachedPreviewsDataProvider.UpdateImagePreviewThumbnailAsync(preview, null, new System.Drawing.Size(preview.Width, preview.Height), imageData);
            }

            return new ImageResult(resultPreview);
        }

        /// <summary>
        /// Each call builds a new action from the shared dependencies, so no state is carried
        /// between calls here.
        /// </summary>
        public async Task<GenerateNativePreviewResult> GenerateNativePreviewAsync(FilePath filePath, CancellationToken cancellation)
        {
            var getDataActionResult = await new GenerateNativePreviewAction(mFileSystem,
                mPreviewsCache, mPreviewsGenerator, mCachedPreviewsDataProvider, mThumbnailGenerationFlags,
                cancellation, new GenerateNativePreviewActionParams(filePath)).ExecuteAsync().ConfigureAwait(false);
            return getDataActionResult;
        }

        private async Task<ImageResult> GetFromCacheOrGenerateThumbnailAsync(FilePath filePath,
                 CancellationToken cancellation)
        {
            var getFromCacheResult = await new GetFromCacheOrGenerateThubmnailAction(mFileSystem,
                 mPreviewsCache, mPreviewsGenerator, mCachedPreviewsDataProvider, cancellation,
                 new GetFromCacheOrGenerateThubmnailActionParams(filePath,
                     mSettingsManager.ItemThumbnailsMaxSize, mThumbnailGenerationFlags)).ExecuteAsync().ConfigureAwait(false);
            return getFromCacheResult;
        }

        /// <summary>
        /// Returns true only when the original exceeds the maximum in width or height and neither
        /// thumbnail dimension is within the threshold of the maximum. With a maximum of 256 and a
        /// 1000x800 original, a 128x100 thumbnail is regenerated. A 600x400 original with a
        /// thumbnail whose width or height IsCloseTo reports as near 256 is kept. A 200x150
        /// original is never regenerated, whatever its thumbnail size.
        /// </summary>
        private bool ShouldRegeneratePreviewThumbnail(IImagePreview preview, BitmapImage thumb, int maxThumbSize)
        {
            // No need to regenerate preview thumbnail :
            //     - cause thumbnail max size is bigger than original image
            // OR 
            //     - if thunbail size is near by size threshhold
            bool regenerate = (preview.Width > maxThumbSize || preview.Height > maxThumbSize) &&
                                (thumb.PixelHeight.IsCloseTo(maxThumbSize, ThumbnailSizeThreshold) == false &&
                                    thumb.PixelWidth.IsCloseTo(maxThumbSize, ThumbnailSizeThreshold) == false);
            return regenerate;
        }

    }
}
