/*
 * Limits how many previews run at once, based on the size of the file or stream being read. Each
 * public thumbnail or full-size method first gets a slot sized to its input, then calls the
 * matching abstract core method that subclasses implement, and holds the slot until that call
 * finishes. Small inputs get a shared no-op slot. Mid-sized inputs share one semaphore and large
 * inputs share another, per instance.
 */
using Connecter;
using Connecter.IO;

using sybelio.IO;

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Model
{
    public abstract class SmallMidLargeFilePreviewReaderBase : PreviewReaderBase
    {
        private const long DefaultMidFileSizeThreashold = 5_000_000;   //5 MB
        private const long DefaultLargeFileSizeThreashold = 150_000_000; //150 MB
        /// <summary>
        /// Used when TryGetLength cannot read the stream's length. It equals the default large
        /// threshold and the size checks are strict, so with default thresholds such a stream goes
        /// to the single large slot.
        /// </summary>
        private const long FileSizeIfCannotBeReadFromStream = 150_000_000;

        private readonly long mMidFileSizeThreashold;
        private readonly long mLargeFileSizeThreashold;

        /// <summary>
        /// The thresholds are not checked against each other. If the mid threshold is at or above
        /// the large one, the mid band is empty and every input at or above the mid threshold waits
        /// for the large slot.
        /// </summary>
        protected SmallMidLargeFilePreviewReaderBase(IFileSystem fileSystem, IEnumerable<string> supportedExtensions, IEnumerable<string> supportedImageExtensions, long midFileSizeThreashold = DefaultMidFileSizeThreashold, long largeFileSizeThreashold = DefaultLargeFileSizeThreashold)
            : base(fileSystem, supportedExtensions, supportedImageExtensions)
        {
            mMidFileSizeThreashold = midFileSizeThreashold;
            mLargeFileSizeThreashold = largeFileSizeThreashold;
        }

        #region Thumbnail

        protected abstract Task<ThumbnailData> GenerateThumbanilCoreAsync(FilePath filePath, ThumbnailGenerationOptions options, CancellationToken cancellation);
        protected abstract Task<ThumbnailData> GenerateThumbnailCoreAsync(Stream stream, FileExtension format, ThumbnailGenerationOptions options, CancellationToken cancellation);

        public override async Task<ThumbnailData> ReadThumbnailAsync(FilePath filePath, ThumbnailGenerationOptions options, CancellationToken cancellation)
        {
            // The slot covers the whole core generation, not just the size lookup, so the limit
            // applies to the actual decoding work.
            using (await AcquireSlotAsync(filePath, cancellation).ConfigureAwait(false))
            {
                return await GenerateThumbanilCoreAsync(filePath, options, cancellation).ConfigureAwait(false);
            }
        }

        public override async Task<ThumbnailData> ReadImageThumbnailAsync(Stream stream, FileExtension format, ThumbnailGenerationOptions options, CancellationToken cancellation)
        {
            // The stream's length decides the size band, and nothing about its position or format
            // is considered.
            using (await AcquireSlotAsync(stream.TryGetLength(FileSizeIfCannotBeReadFromStream), cancellation).ConfigureAwait(false))
            {
                return await GenerateThumbnailCoreAsync(stream, format, options, cancellation).ConfigureAwait(false);
            }
        }

        #endregion

        #region Full size Image

        protected abstract Task<System.Windows.Media.Imaging.BitmapSource> GenerateFullSizeImageCoreAsync(FilePath filePath, ImageGenerationOptions options, CancellationToken cancellation);
        protected abstract Task<System.Windows.Media.Imaging.BitmapSource> GenerateFullSizeImageCoreAsync(Stream stream, FileExtension format, ImageGenerationOptions options, CancellationToken cancellation);

        public override async Task<System.Windows.Media.Imaging.BitmapSource> ReadFullSizeImageAsync(FilePath filePath, ImageGenerationOptions options, CancellationToken cancellation)
        {
            using (await AcquireSlotAsync(filePath, cancellation).ConfigureAwait(false))
            {
                return await GenerateFullSizeImageCoreAsync(filePath, options, cancellation).ConfigureAwait(false);
            }
        }

        public override async Task<System.Windows.Media.Imaging.BitmapSource> ReadImageFullSizePreviewAsync(Stream stream, FileExtension format, ImageGenerationOptions options, CancellationToken cancellation)
        {
            using (await AcquireSlotAsync(stream.TryGetLength(FileSizeIfCannotBeReadFromStream), cancellation).ConfigureAwait(false))
            {
                return await GenerateFullSizeImageCoreAsync(stream, format, options, cancellation).ConfigureAwait(false);
            }
        }

        #endregion

        #region Locks

        /// <summary>
        /// Up to five mid-sized and one large generation can run at once. Thumbnails and full-size
        /// images from the same instance compete for these slots.
        /// </summary>
        private readonly SemaphoreSlim mMidSizeImagesSemaphor = new SemaphoreSlim(5);
        private readonly SemaphoreSlim mLargeSizeImagesSemaphor = new SemaphoreSlim(1);

        private async Task<IDisposable> AcquireSlotAsync(FilePath filePath, CancellationToken cancellation)
        {
            // The file size is read before any slot is taken, so this lookup itself is never
            // throttled.
            var fileSize = await mFileSystem.GetFileSizeAsync(filePath.FullPath).ConfigureAwait(false);
            return await AcquireSlotAsync(fileSize, cancellation).ConfigureAwait(false);
        }

        private async Task<IDisposable> AcquireSlotAsync(long fileSize, CancellationToken cancellation)
        {
            // Example with default thresholds: 4,999,999 bytes gets the no-op slot, 5,000,000
            // waits on the mid semaphore, and 150,000,000 waits on the large one.
            if (fileSize < mMidFileSizeThreashold)
                return DummySlot.Instance;
            if (fileSize < mLargeFileSizeThreashold)
                return await mMidSizeImagesSemaphor.AcquireSlotAsync(cancellation).ConfigureAwait(false);
            return await mLargeSizeImagesSemaphor.AcquireSlotAsync(cancellation).ConfigureAwait(false);
        }

        /// <summary>
        /// A shared instance is returned for small inputs, so disposing it in the caller's using
        /// block has no effect on either semaphore.
        /// </summary>
        private class DummySlot : IDisposable
        {
            private DummySlot() { }
            public void Dispose() { GC.SuppressFinalize(this); }

            public static DummySlot Instance = new DummySlot();
        }

        #endregion
    }
}
