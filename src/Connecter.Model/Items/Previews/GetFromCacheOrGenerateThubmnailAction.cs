/*
 * Resolves a thumbnail for one file path from the persisted preview cache, generating a new one
 * only when needed. ExecuteAsync reads the first cached preview for the path and then branches.
 * With no cache entry it generates a thumbnail without storing it. If the file no longer exists it
 * serves the cached image. If the file's identity still matches and the cached image is acceptable
 * it serves that, and otherwise it regenerates and writes the result back to both caches.
 * HasFileChangedInFS runs before any regeneration that stores data, because it sets the file
 * identity the store update uses.
 */
using System;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.BusinessObjects.Cache;
using Connecter.DataAccess;
using sybelio.IO;
using sybelio.Presentation.WPF.Media;
using FileSystemExtensions = sybelio.IO.FileSystemExtensions;


namespace Connecter.Model.Items.Previews
{
   internal class GetFromCacheOrGenerateThubmnailAction
   {
      #region Constant

      /// <summary>
      /// Pixel tolerance given to IsCloseTo when ShouldRegenerateThumbnail compares the cached
      /// bitmap's dimensions with mMaxThumbSize.
      /// </summary>
      private const int ThumbnailSizeThreshold = 2;

      #endregion
      #region Fields
      //external dependencies, interfaces
      private readonly IFileSystem mFileSystem;
      private readonly IItemPreviewsCache mPreviewsCache;
      private readonly IPreviewsGenerator mPreviewsGenerator;
      private readonly ICachedPreviewsDataProvider mCachedPreviewsDataProvider;
      private readonly CancellationToken mCancellation;

      //variables
      private readonly FilePath mFilePath;
      private readonly int mMaxThumbSize;
      private readonly ThumbnailGenerationFlags mThumbGenerationFlags;

      //others, cached
      private FileIdentity mCurrentFileIdentity;

      #endregion

      #region Contructor

      public GetFromCacheOrGenerateThubmnailAction(IFileSystem fileSystem, 
         IItemPreviewsCache previewsCache,
         IPreviewsGenerator previewsGenerator,
         ICachedPreviewsDataProvider cachedPreviewsDataProvider,
         CancellationToken cancellation,
         GetFromCacheOrGenerateThubmnailActionParams prms)
      {
         mFileSystem = fileSystem;
         mPreviewsCache = previewsCache;
         mPreviewsGenerator = previewsGenerator;
         mCachedPreviewsDataProvider = cachedPreviewsDataProvider;
         mCancellation = cancellation;

         mFilePath = prms.FilePath;
         mMaxThumbSize = prms.MaxThumbSize;
         mThumbGenerationFlags = prms.ThumbnailGenerationFlags;
      }

      #endregion

      #region Methods

      public async Task<ImageResult> ExecuteAsync()
      {
         var cacheData = await GetCachePreviewAsync().ConfigureAwait(false);

         BitmapSource thumb;
         ImageResult tempResult;
         ImageResult result;
         // With no cache entry, the generated bitmap is returned as is and no cache is updated,
         // whatever the generation status.
         if (cacheData == null)
         {
            var thumbData = await GenerateThumbnailAsync().ConfigureAwait(false);          
            result = new ImageResult(thumbData.Bitmap);
         }
         else if (!mFileSystem.FileExists(mFilePath))
         {
            // The file is missing, so nothing can be regenerated; thumb may be null, and the
            // result then carries a null bitmap.
            thumb = await GetThumbnailFromCacheAsync(cacheData).ConfigureAwait(false);

            if (thumb != null)
            {
               UpdateThumbnailInMemoryCache(cacheData, thumb);
            }

            result = new ImageResult(thumb);
         }
         else if (!HasFileChangedInFS(cacheData))
         {
            thumb = await GetThumbnailFromCacheAsync(cacheData).ConfigureAwait(false);
            // For example, with mMaxThumbSize 256, a stored preview of 1024x768 and a cached
            // bitmap of 128x96, the preview exceeds the maximum and neither side is near 256, so
            // the thumbnail is regenerated.
            if (thumb != null && !ShouldRegenerateThumbnail(cacheData, thumb))
            {
               UpdateThumbnailInMemoryCache(cacheData, thumb);
               result = new ImageResult(thumb);
            }
            else
            {
               tempResult = await RegenerateThumbnailAsync(cacheData).ConfigureAwait(false);
               result = tempResult;
            }
         }
         else
         {
            // The file's size or write time differs from the cache entry, so the cached image is
            // not read at all.
            tempResult = await RegenerateThumbnailAsync(cacheData).ConfigureAwait(false);

            result = tempResult;
         }

         return result;
      }

      private async Task<CachePreview> GetCachePreviewAsync()
      {
         var cacheItem =
            (await mCachedPreviewsDataProvider.GetCacheItemByFilePathAsync(mFilePath, mCancellation)
                         .ConfigureAwait(false)) as CacheItem;

         // Checked after the await so a cancelled call stops before returning data.
         mCancellation.ThrowIfCancellationRequested();

         // Only the first stored preview is used; a missing item or an empty preview list counts
         // as no cache.
         return cacheItem == null || cacheItem.Previews.IsEmpty()
                   ? null
                   : cacheItem.Previews.First();
      }

      private async Task<BitmapSource> GetThumbnailFromCacheAsync(CachePreview cachePreview)
      {
         var fileThreadImage = await mCachedPreviewsDataProvider.GetImagePreviewThumbnailAsync(cachePreview, mCancellation).ConfigureAwait(false);
         mCancellation.ThrowIfCancellationRequested();
         // Missing stored image data yields a null bitmap rather than an exception here.
         return fileThreadImage == null
                   ? (BitmapSource)null
                   : sybelio.Presentation.WPF.Media.BitmapUtil.ReadImage(fileThreadImage);
      }

      private async Task<ThumbnailData> GenerateThumbnailAsync()
      {
         var thumbData = await mPreviewsGenerator.GenerateThumbnailPreviewForAsync(mFilePath, mCancellation, mThumbGenerationFlags).ConfigureAwait(false);

         mCancellation.ThrowIfCancellationRequested();
         return thumbData;
      }

      private async Task<ImageResult> RegenerateThumbnailAsync(CachePreview preview)
      {
         var thumbData = await GenerateThumbnailAsync().ConfigureAwait(false);

         // Only successful generations are cached, but the bitmap is returned in every case.
         if (thumbData.Status == GetThumbnailStatus.Successful)
         {
            UpdateThumbnailInCaches(preview, thumbData);
         }

         return new ImageResult(thumbData.Bitmap);
      }

      private bool HasFileChangedInFS(CachePreview preview)
      {
         mCurrentFileIdentity = mFileSystem.GetFileIdentity(mFilePath.FullPath, false);
         mCancellation.ThrowIfCancellationRequested();
         // Rebuilds an identity from the cached size and last write time and compares it with the
         // live one using FileIdentity's != operator.
         var fileIdentity = new FileIdentity(preview.Item.FileSize, preview.Item.LastWriteTime, string.Empty);
         return mCurrentFileIdentity != fileIdentity;
      }

      private bool ShouldRegenerateThumbnail(CachePreview preview, BitmapSource thumb)
      {
         // Regenerates only when the stored preview exceeds the maximum on some side and neither
         // bitmap dimension is close to the maximum.
         return (
                   preview.Width > mMaxThumbSize || preview.Height > mMaxThumbSize)
                && (
                      !thumb.PixelHeight.IsCloseTo(mMaxThumbSize, ThumbnailSizeThreshold)
                      && !thumb.PixelWidth.IsCloseTo(mMaxThumbSize, ThumbnailSizeThreshold));
      }

      private void UpdateThumbnailInMemoryCache(CachePreview preview, BitmapSource thumb)
      {
         // Not awaited, so ExecuteAsync returns without waiting for the memory cache write.
         Task.Run(() =>
         {
            var imagePreview = new NativeImagePreview(mFilePath, 0, preview.Width, preview.Height);
            mPreviewsCache.AddOrUpdateThumbnail(imagePreview, thumb);
         });
      }

      private void UpdateThumbnailInCaches(CachePreview preview, ThumbnailData thumbData)
      {
         Task.Run(() =>
            {
               var imagePreview = new NativeImagePreview(mFilePath, 0, preview.Width, preview.Height);
               mPreviewsCache.AddOrUpdateThumbnail(imagePreview, thumbData.Bitmap);
               // Encodes the bitmap at high quality for the persisted store, which is written
               // along with the original image size truncated to whole pixels and the current file
               // identity.
               var imageData = thumbData.Bitmap.GetImageData(BitmapSourceSaveQuality.High);
               var size = new System.Drawing.Size((int)thumbData.OriginalImageSize.Width, (int)thumbData.OriginalImageSize.Height);
               // The returned task is not awaited, so the persisted write finishes in the
               // background.
               mCachedPreviewsDataProvider.UpdateImagePreviewThumbnailAsync(preview, mCurrentFileIdentity, size, imageData);
            }
         );
      }

      #endregion
   }
}
