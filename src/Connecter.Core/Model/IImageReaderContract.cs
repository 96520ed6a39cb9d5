/*
 * Supplies a do-nothing implementation of both preview-reader interfaces. Every capability query
 * answers false, both extension lists are null and priority is fixed at Low. All four read methods
 * return null in place of a task. Nothing here keeps state or raises the declared event, so the
 * members can be called in any order.
 */
using sybelio;
using System.Collections.Generic;

namespace Connecter.Model
{
    internal abstract class IImageReaderContract : IPreviewReader, IImageFilePreviewReader
    {
        /// <summary>
        /// Null rather than an empty sequence, so code that enumerates this property directly must
        /// check for null first.
        /// </summary>
        public IEnumerable<Connecter.IO.FileExtension> AllSupportedExtensions => null;
        public IEnumerable<Connecter.IO.FileExtension> SupportedImageExtensions => null;
        public PreviewReaderPriority Priority => PreviewReaderPriority.Low;
        public bool SupportsFullSizePreview => false;

        public event SingleValueArgsEventHandler<IEnumerable<Connecter.IO.FileExtension>> PreviewsGenerationChanged;

        /// <summary>
        /// Returns false for every extension, which agrees with the null extension lists: this
        /// reader reports nothing as readable.
        /// </summary>
        public bool CanRead(Connecter.IO.FileExtension ext)
        {
            return false;
        }

        public bool CanReadImage(Connecter.IO.FileExtension ext)
        {
            return false;
        }

        public System.Threading.Tasks.Task<System.Windows.Media.Imaging.BitmapSource> ReadFullSizeImageAsync(Connecter.IO.FilePath filePath, ImageGenerationOptions options, System.Threading.CancellationToken cancellation)
        {
            return null;
        }

        public System.Threading.Tasks.Task<System.Windows.Media.Imaging.BitmapSource> ReadImageFullSizePreviewAsync(System.IO.Stream stream, Connecter.IO.FileExtension format, ImageGenerationOptions options, System.Threading.CancellationToken cancellation)
        {
            return null;
        }

        public System.Threading.Tasks.Task<ThumbnailData> ReadImageThumbnailAsync(System.IO.Stream stream, Connecter.IO.FileExtension format, ThumbnailGenerationOptions options, System.Threading.CancellationToken cancellation)
        {
            return null;
        }

        public System.Threading.Tasks.Task<ThumbnailData> ReadThumbnailAsync(Connecter.IO.FilePath filePath, ThumbnailGenerationOptions options, System.Threading.CancellationToken cancellation)
        {
            return null;
        }
    }
}
