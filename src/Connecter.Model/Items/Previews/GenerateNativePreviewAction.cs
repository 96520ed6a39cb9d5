/*
 * Produces a preview image for one file path, using a persisted preview cache to decide whether a
 * new thumbnail must be generated. ExecuteAsync starts the work on the thread pool, where the
 * file's cache record is looked up. A thumbnail is generated when there is no record, when the
 * record is not marked to skip previews, or when the file's size or write time no longer match the
 * record; then the in-memory previews cache is refreshed. The fields carry state between these
 * steps, and a completion handler writes the chosen change back to the persisted cache. The result
 * holds the preview and bitmap, or the reason none was made.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.BusinessObjects.Cache;
using Connecter.DataAccess;
using sybelio.IO;

namespace Connecter.Model.Items.Previews
{
    /// <summary>
    /// Fields are never reset, so state from one ExecuteAsync call carries into any later call on
    /// the same instance.
    /// </summary>
    class GenerateNativePreviewAction
    {
        readonly IFileSystem mFileSystem;
        readonly IItemPreviewsCache mPreviewsCache;
        readonly IPreviewsGenerator mPreviewsGenerator;
        readonly ICachedPreviewsDataProvider mCachedPreviewsDataProvider;
        readonly ThumbnailGenerationFlags mThumbnailGenerationFlags;
        readonly FilePath mFilePath;
        readonly CancellationToken mCancellation;

        CacheItem mCacheItem;
        /// <summary>
        /// Set only after a bitmap was generated; it selects which persisted-cache write
        /// ProcessPostUpdateAction makes.
        /// </summary>
        CacheUpdateAction mUpdateAction;
        NativeImagePreview mNativePreview;
        /// <summary>
        /// Starts as NotReadable and keeps that value when the file does not exist or no thumbnail
        /// is generated, and ExecuteAsync reports on that value.
        /// </summary>
        ThumbnailData mThumbnailData = ThumbnailData.NotReadable;

        public GenerateNativePreviewAction(
            IFileSystem fileSystem,
            IItemPreviewsCache previewsCache,
            IPreviewsGenerator previewsGenerator,
            ICachedPreviewsDataProvider cachedPreviewsDataProvider,
            ThumbnailGenerationFlags thumbnailGenerationFlags,
            CancellationToken cancellation,
            GenerateNativePreviewActionParams prms
        )
        {
            mFileSystem = fileSystem;
            mPreviewsCache = previewsCache;
            mPreviewsGenerator = previewsGenerator;
            mCachedPreviewsDataProvider = cachedPreviewsDataProvider;
            mThumbnailGenerationFlags = thumbnailGenerationFlags;
            // Only the file path is taken from the parameters object.
            mFilePath = prms.FilePath;
            mCancellation = cancellation;
        }

        public async Task<GenerateNativePreviewResult> ExecuteAsync()
        {
            // The task is kept in a variable so the completion handler can be attached before it
            // is awaited; the handler runs ProcessPostUpdateAction on the default scheduler.
            var generatePreviwTask = GenerateNativePreviewAsync();

            generatePreviwTask.WhenDone(OnGeneratePreviewCompleted, TaskScheduler.Default);
            await generatePreviwTask.ConfigureAwait(continueOnCapturedContext: false);

            // The checks are ordered: an unreadable status wins over a missing preview. A preview
            // is created only when a bitmap exists, so the success branch always has a non-null
            // preview.
            if (mThumbnailData.Status == GetThumbnailStatus.NotReadableFromFile)
            {
                return GenerateNativePreviewResult.Failed(
                    GenerateNativePreviewStatus.ContentNotAvailableOnDisk
                );
            }
            else if (mNativePreview == null)
            {
                return GenerateNativePreviewResult.Failed(
                    GenerateNativePreviewStatus.NativePreviewNotAvaialabe
                );
            }
            else
            {
                return GenerateNativePreviewResult.Successful(
                    mNativePreview,
                    mThumbnailData.Bitmap
                );
            }
        }

        
        Task GenerateNativePreviewAsync()
        {
            // Passing the token to Task.Run means a token cancelled before the task starts cancels
            // it without running the body; the ThrowIfCancellationRequested calls inside cancel it
            // later.
            return Task.Run(
                async () =>
                {
                    if (this.mFileSystem.FileExists(mFilePath.FullPath))
                    {
                        mCancellation.ThrowIfCancellationRequested();
                        // The result is cast with as, so a record of any other type is treated the
                        // same as no record.
                        mCacheItem = await mCachedPreviewsDataProvider.GetCacheItemByFilePathAsync(
                            mFilePath,
                            mCancellation
                        ).ConfigureAwait(continueOnCapturedContext: false)
                         as CacheItem;

                        if (mCacheItem == null)
                        {
                            await CacheItemNotAvaialbeAsync(
                            ).ConfigureAwait(continueOnCapturedContext: false);
                        }
                        else
                        {
                            await CacheItemAvailableAsync().ConfigureAwait(continueOnCapturedContext: false);
                        }
                    }

                    // Runs whether or not the file exists; when no preview was created it does
                    // nothing.
                    UpdateInMemoryPreviewsCache();
                },
                mCancellation
            );
        }


        /// <summary>
        /// With no persisted record, a produced bitmap selects CreateCacheItem, so a new record is
        /// written after completion.
        /// </summary>
        async Task CacheItemNotAvaialbeAsync()
        {
            mThumbnailData = await mPreviewsGenerator.GenerateThumbnailPreviewForAsync(
                mFilePath,
                mCancellation,
                mThumbnailGenerationFlags
            ).ConfigureAwait(continueOnCapturedContext: false);

            if (mThumbnailData.Bitmap != null)
            {
                this.mUpdateAction = CacheUpdateAction.CreateCacheItem;
                CreateNativePreviewFromThumbnailData();
            }
        }


        /// <summary>
        /// When a record exists and is not marked to skip, the thumbnail is always regenerated and
        /// only the record's thumbnail is updated.
        /// </summary>
        async Task CacheItemAvailableAsync()
        {
            if (mCacheItem.ShouldSkipPreview)
            {
                await RegenerateCachePreviewIfItemHasChangedAsync().ConfigureAwait(continueOnCapturedContext: false);
            }
            else
            {
                mThumbnailData = await mPreviewsGenerator.GenerateThumbnailPreviewForAsync(
                    mFilePath,
                    mCancellation,
                    mThumbnailGenerationFlags
                ).ConfigureAwait(continueOnCapturedContext: false);

                if (mThumbnailData.Bitmap != null)
                {
                    mUpdateAction = CacheUpdateAction.UpdateThumbnailOnly;
                    CreateNativePreviewFromThumbnailData();
                }
            }
        }


        /// <summary>
        /// For records marked to skip, the thumbnail is regenerated only when the file's current
        /// identity differs from one built from the stored size and last write time. If
        /// GetFileIdentity returns null, nothing is done.
        /// </summary>
        async Task RegenerateCachePreviewIfItemHasChangedAsync()
        {
            var currentFileIdentity = mFileSystem.GetFileIdentity(
                this.mCacheItem.FullPathEnc
            );

            if (currentFileIdentity != null)
            {
                var lastKnownFileIdentity = new FileIdentity(
                    this.mCacheItem.FileSize,
                    this.mCacheItem.LastWriteTime,
                    string.Empty
                );

                if (!(currentFileIdentity).Equals(lastKnownFileIdentity))
                {
                    mCancellation.ThrowIfCancellationRequested();
                    mThumbnailData = await mPreviewsGenerator.GenerateThumbnailPreviewForAsync(
                        mFilePath,
                        mCancellation,
                        mThumbnailGenerationFlags
                    ).ConfigureAwait(continueOnCapturedContext: false);

                    // As on the other paths, a preview and cache update are only made when a
                    // bitmap was produced.
                    if (mThumbnailData.Bitmap != null)
                    {
                        CreateNativePreviewFromThumbnailData();
                        mUpdateAction = CacheUpdateAction.UpdateThumbnailOnly;
                    }
                }
            }
        }


        /// <summary>
        /// Builds the preview once, from the bitmap's pixel width and height, and later calls
        /// return the same instance. Callers must make sure mThumbnailData.Bitmap is non-null
        /// first.
        /// </summary>
        NativeImagePreview CreateNativePreviewFromThumbnailData()
        {
            if (mNativePreview == null)
            {
                mNativePreview = new NativeImagePreview(
                    mFilePath,
                    0,
                    mThumbnailData.Bitmap.PixelWidth,
                    mThumbnailData.Bitmap.PixelHeight
                );
            }

            return mNativePreview;
        }


        /// <summary>
        /// HasImage decides whether the preview's thumbnail is stored in the in-memory cache or
        /// removed from it.
        /// </summary>
        void UpdateInMemoryPreviewsCache()
        {
            if (mNativePreview != null)
            {
                if (mThumbnailData.HasImage)
                {
                    mPreviewsCache.AddOrUpdateThumbnail(mNativePreview, mThumbnailData.Bitmap);
                }
                else
                {
                    mPreviewsCache.RemoveThumbnail(mNativePreview);
                }
            }
        }


        /// <summary>
        /// Writes to the persisted cache according to mUpdateAction. The bitmap is read without a
        /// null check, which relies on the update action being set only after a non-null bitmap was
        /// produced.
        /// </summary>
        void ProcessPostUpdateAction()
        {
            if (mUpdateAction == CacheUpdateAction.None)
            {
                return;
            }

            // The original size is truncated to whole pixels, so 1920.7 x 1080.2 becomes 1920 x
            // 1080.
            var originalImageSize = new Size(
                (int)this.mThumbnailData.OriginalImageSize.Width,
                (int)this.mThumbnailData.OriginalImageSize.Height
            );

            var imageData = this.mThumbnailData.Bitmap.GetImageData(BitmapSourceSaveQuality.VeryHigh);

            if (mUpdateAction == CacheUpdateAction.CreateCacheItem)
            {
                // A new record takes the identity of the file at mFilePath's full path.
                var currentFileIdentity = this.mFileSystem.GetFileIdentity(this.mFilePath.FullPath);

                this.mCachedPreviewsDataProvider.CreateCacheItemAsync(
                    mFilePath,
                    currentFileIdentity,
                    originalImageSize,
                    imageData
                );
            }
            else
            {
                // An update uses the record's stored path, and nothing is written when no identity
                // comes back.
                var currentFileIdentity = mFileSystem.GetFileIdentity(
                    this.mCacheItem.FullPathEnc
                );

                if (currentFileIdentity != null)
                {
                    // The record's size and write time are refreshed so they match the file as it
                    // is now.
                    mCacheItem.FileSize = currentFileIdentity.FileSize;
                    mCacheItem.LastWriteTime = currentFileIdentity.LastWriteTime;

                    // Only the record's first preview is considered: when there is none, a preview
                    // is added; otherwise the existing one is updated in place.
                    var existingPreview = mCacheItem.Previews.FirstOrDefault();

                    if (existingPreview == null)
                    {
                        mCachedPreviewsDataProvider.AddPreviewToCacheItemAsync(
                            mCacheItem,
                            originalImageSize,
                            imageData
                        );
                    }
                    else if (mThumbnailData.Bitmap != null)
                    {
                        this.mCachedPreviewsDataProvider.UpdateImagePreviewThumbnailAsync(
                            existingPreview,
                            currentFileIdentity,
                            originalImageSize,
                            imageData
                        );
                    }
                    else if (mThumbnailData.Status == GetThumbnailStatus.ImageNotAvailable)
                    {
                        this.mCachedPreviewsDataProvider.UpdateImagePreviewThumbnailAsync(
                            existingPreview,
                            currentFileIdentity,
                            Size.Empty,
                            null
                        );
                    }
                }
            }
        }

        /// <summary>
        /// This is the completion callback attached in ExecuteAsync.
        /// </summary>
        void OnGeneratePreviewCompleted()
        {
            ProcessPostUpdateAction();
        }
                
    }
}
