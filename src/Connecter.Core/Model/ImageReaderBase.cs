/*
 * Base classes for image readers. ImageReaderBase keeps the file system, the sets of supported
 * extensions and an event for changes in preview generation. SmallMidLargeFileImageReaderBase
 * wraps thumbnail and full-size reads so that each first takes a concurrency slot chosen by file
 * size, then calls the subclass's core generation method while holding it. Files below the mid
 * threshold run with no limit, mid-size files share five slots and large files go one at a time.
 */
using Connecter.IO;
using sybelio;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Connecter.Model
{
    public abstract class ImageReaderBase : IImageReader
    {
        /// <summary>
        /// Static, so every derived reader shares these two factories; thumbnail and full-size work
        /// get separate schedulers.
        /// </summary>
        protected readonly static TaskFactory mThumbnailGenerationFactory = 
            new TaskFactory(new IOTaskScheduler());
        protected readonly static TaskFactory mFullSizeGenerationFactory = 
            new TaskFactory(new IOTaskScheduler());

        /// <summary>
        /// A hash set gives quick lookups for CanRead, and duplicate extensions in the input
        /// collapse to one entry.
        /// </summary>
        private readonly IImmutableSet<FileExtension> mSupportedExtensions;
        protected readonly IFileSystem mFileSystem;

        public event SingleValueArgsEventHandler<IEnumerable<FileExtension>> PreviewsGenerationChanged;

        protected ImageReaderBase(
            IFileSystem fileSystem, 
            IEnumerable<string> supportedExtensions, 
            IEnumerable<string> supportedImageExtensions)
        {
            this.mFileSystem = fileSystem;
            this.mSupportedExtensions = 
                supportedExtensions.Select(f => FileExtension.Create(f)).ToImmutableHashSet();
            // Kept as its own array; it is not checked against the full supported set, and CanRead
            // does not consult it.
            this.SupportedImageExtensions = supportedImageExtensions.Select(f => FileExtension.Create(f)).ToArray();
        }

        public IEnumerable<FileExtension> AllSupportedExtensions { get { return this.mSupportedExtensions; } }
        public IEnumerable<FileExtension> SupportedImageExtensions { get; private set; }

        public abstract ImageReaderPriority Priority { get; }

        public bool CanRead(FileExtension ext)
        {
            return this.AllSupportedExtensions.Contains(ext);
        }

        public abstract Task<ThumbnailData> ReadThumbnailAsync(
            FilePath filePath, ThumbnailGenerationOptions options, CancellationToken cancellation);
        public abstract Task<BitmapSource> ReadFullSizeImageAsync(
            FilePath filePath, CancellationToken cancellation);


        protected void RaisePreviewsGenerationChanged(IEnumerable<FileExtension> extensions)
        {
            // Copying the delegate to a local first means an unsubscribe between the null check
            // and the call cannot leave a null delegate to invoke.
            var preventGenerationChanged = this.PreviewsGenerationChanged;

            if (preventGenerationChanged != null)
            {
                preventGenerationChanged(this, new SingleValueEventArgs<IEnumerable<FileExtension>>(extensions));
            }
        }
    }

    public abstract class SmallMidLargeFileImageReaderBase : ImageReaderBase
    {
        /// <summary>
        /// Thresholds are in decimal units: 5,000,000 and 150,000,000 bytes.
        /// </summary>
        private const long DefaultMidFileSizeThreashold = 5 * 1000 * 1000;
        private const long DefaultLargeFileSizeThreashold = 150 * 1000 * 1000;
        private readonly long mMidFileSizeThreashold;
        private readonly long mLargeFileSizeThreashold;

        /// <summary>
        /// Instance fields, so the limits of five mid-size files and one large file apply per
        /// reader object, not across all readers.
        /// </summary>
        private readonly SemaphoreSlim mMidSizeImagesSemaphor = new SemaphoreSlim(5);
        private readonly SemaphoreSlim mLargeSizeImagesSemaphor = new SemaphoreSlim(1);

        protected abstract Task<ThumbnailData> GenerateThumbanilCoreAsync(
            FilePath filePath, ThumbnailGenerationOptions options, 
            CancellationToken cancellation);

        protected abstract Task<BitmapSource> GenerateFullSizeImageCoreAsync(
            FilePath filePath, CancellationToken cancellation);

        protected SmallMidLargeFileImageReaderBase(
            IFileSystem fileSystem, 
            IEnumerable<string> supportedExtensions,
            IEnumerable<string> supportedImageExtensions,
            long midFileSizeThreashold = DefaultMidFileSizeThreashold,
            long largeFileSizeThreashold = DefaultLargeFileSizeThreashold)
            : base(fileSystem, supportedExtensions, supportedImageExtensions)
        {
            this.mMidFileSizeThreashold = midFileSizeThreashold;
            this.mLargeFileSizeThreashold = largeFileSizeThreashold;
        }

        public override async Task<ThumbnailData> ReadThumbnailAsync(
            FilePath filePath, ThumbnailGenerationOptions options, CancellationToken cancellation)
        {
            // The slot stays held across the awaited core generation and is disposed when it
            // completes or throws.
            using (var slot = await this.AcquireSlotAsync(filePath, cancellation).ConfigureAwait(false))
            {
                return await this.GenerateThumbanilCoreAsync(filePath, options, cancellation).ConfigureAwait(false);
            }
        }

        public override async Task<BitmapSource> ReadFullSizeImageAsync(FilePath filePath, CancellationToken cancellation)
        {
            using (var slot = await this.AcquireSlotAsync(filePath, cancellation).ConfigureAwait(false))
            {
                return await this.GenerateFullSizeImageCoreAsync(filePath, cancellation).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Examples: 2,000,000 bytes returns the no-op slot, 20,000,000 waits on the mid-size
        /// semaphore, and exactly 150,000,000 waits on the large one because that test is &gt;=.
        /// The size is read before any waiting, and the cancellation token is passed only to the
        /// semaphore waits.
        /// </summary>
        private async Task<IDisposable> AcquireSlotAsync(FilePath filePath, CancellationToken cancellation)
        {
            long fileSize = await this.mFileSystem.GetFileSizeAsync(filePath.FullPath).ConfigureAwait(false);

            if (fileSize < this.mMidFileSizeThreashold)
            {
                return DummySlot.Instance;
            }

            if (fileSize >= this.mLargeFileSizeThreashold)
            {
                return await this.mLargeSizeImagesSemaphor.AcquireSlotAsync(cancellation).ConfigureAwait(false);
            }

            return await this.mMidSizeImagesSemaphor.AcquireSlotAsync(cancellation).ConfigureAwait(false);
        }

        /// <summary>
        /// A disposable that does nothing, so small files take the same using path as limited ones;
        /// all small files share the single Instance.
        /// </summary>
        private class DummySlot : IDisposable
        {
            private DummySlot() { }
            public static DummySlot Instance = new DummySlot();
            public void Dispose() { }
        }
    }
}
