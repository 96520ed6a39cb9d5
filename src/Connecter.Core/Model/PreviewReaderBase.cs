/*
 * Gives preview readers a shared base. The constructor turns two lists of extension strings into
 * immutable sets, and CanRead and CanReadImage answer by set lookup. Derived readers supply
 * Priority and the four read methods, which work either from a file path or from a stream plus an
 * explicit format. They may queue work on two static task factories shared by every derived class,
 * and they raise PreviewsGenerationChanged through the protected helper.
 */
using Connecter.IO;
using sybelio;
using sybelio.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;
using System.Windows.Media.Imaging;

namespace Connecter.Model
{
    public abstract class PreviewReaderBase : IPreviewReader, IImageFilePreviewReader
    {
        readonly ImmutableHashSet<Connecter.IO.FileExtension> mSupportedExtensions;
        readonly ImmutableHashSet<Connecter.IO.FileExtension> mSupportedImageExtensions;
        protected readonly IFileSystem mFileSystem;

        /// <summary>
        /// Static, so one factory of each kind serves all derived readers. Thumbnail work and
        /// full-size work go to separate IOTaskScheduler instances.
        /// </summary>
        protected static readonly TaskFactory mThumbnailGenerationFactory = new TaskFactory(new IOTaskScheduler());
        protected static readonly TaskFactory mFullSizeGenerationFactory = new TaskFactory(new IOTaskScheduler());

        protected PreviewReaderBase(IFileSystem fileSystem, IEnumerable<string> supportedExtensions, IEnumerable<string> supportedImageExtensions)
        {
            mFileSystem = fileSystem;

            // The two sets are built independently, so CanReadImage does not consult the full
            // list. Entries that Create maps to equal values collapse into one set element.
            mSupportedExtensions = supportedExtensions.Select(f => Connecter.IO.FileExtension.Create(f)).ToImmutableHashSet();
            mSupportedImageExtensions = supportedImageExtensions.Select(f => Connecter.IO.FileExtension.Create(f)).ToImmutableHashSet();
        }


        public IEnumerable<Connecter.IO.FileExtension> AllSupportedExtensions => mSupportedExtensions; 
        public IEnumerable<Connecter.IO.FileExtension> SupportedImageExtensions => mSupportedImageExtensions;

        public abstract PreviewReaderPriority Priority { get; }
        public virtual bool SupportsFullSizePreview => true;

        public event SingleValueArgsEventHandler<IEnumerable<Connecter.IO.FileExtension>> PreviewsGenerationChanged;

        public bool CanRead(Connecter.IO.FileExtension ext) => mSupportedExtensions.Contains(ext);
        public bool CanReadImage(Connecter.IO.FileExtension ext) => mSupportedImageExtensions.Contains(ext);


        /// <summary>
        /// The null-conditional call does nothing when there are no subscribers; the sender passed
        /// is this reader.
        /// </summary>
        protected void RaisePreviewsGenerationChanged(IEnumerable<Connecter.IO.FileExtension> extensions) =>
            PreviewsGenerationChanged?.Invoke(this, new SingleValueEventArgs<IEnumerable<Connecter.IO.FileExtension>>(extensions));



        public abstract Task<ThumbnailData> ReadThumbnailAsync(FilePath filePath, ThumbnailGenerationOptions options, CancellationToken cancellation);
        public abstract Task<BitmapSource> ReadFullSizeImageAsync(FilePath filePath, ImageGenerationOptions options, CancellationToken cancellation);

        public abstract Task<BitmapSource> ReadImageFullSizePreviewAsync(Stream stream, Connecter.IO.FileExtension format, ImageGenerationOptions options, CancellationToken cancellation);
        public abstract Task<ThumbnailData> ReadImageThumbnailAsync(Stream stream, Connecter.IO.FileExtension format, ThumbnailGenerationOptions options, CancellationToken cancellation);

    }
}
