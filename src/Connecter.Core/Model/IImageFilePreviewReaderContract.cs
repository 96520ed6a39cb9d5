/*
 * Implements IImageFilePreviewReader with fixed defaults: null for the extension list and both
 * tasks, false for the capability checks. Being abstract, it is never instantiated itself.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Connecter.Model
{    abstract class IImageFilePreviewReaderContract : IImageFilePreviewReader
    {
        public IEnumerable<Connecter.IO.FileExtension> SupportedImageExtensions { get { return null; } }
        public bool SupportsFullSizePreview { get { return false; } }
        /// <summary>
        /// Accepts no extension, matching the null SupportedImageExtensions and false
        /// SupportsFullSizePreview above.
        /// </summary>
        public bool CanReadImage(Connecter.IO.FileExtension ext) { return false; }

        public Task<BitmapSource> ReadImageFullSizePreviewAsync(System.IO.Stream stream, Connecter.IO.FileExtension format, ImageGenerationOptions options, CancellationToken cancellation)
        {
            return null;
        }

        public Task<ThumbnailData> ReadImageThumbnailAsync(System.IO.Stream stream, Connecter.IO.FileExtension format, ThumbnailGenerationOptions options, CancellationToken cancellation)
        {
            return null;
        }
    }
}
