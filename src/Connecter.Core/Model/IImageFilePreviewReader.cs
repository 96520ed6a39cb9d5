/*
 * Declares a decoder that turns an image stream into a thumbnail or a full-size bitmap.
 * CanReadImage and SupportedImageExtensions test an extension before reading, and
 * SupportsFullSizePreview flags whether the full-size path is offered.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.IO;

namespace Connecter.Model
{
    public interface IImageFilePreviewReader
    {
        IEnumerable<FileExtension> SupportedImageExtensions { get; }
        bool SupportsFullSizePreview { get; }
        bool CanReadImage(FileExtension ext);
        Task<ThumbnailData> ReadImageThumbnailAsync(Stream stream, FileExtension format, ThumbnailGenerationOptions options, CancellationToken cancellation);
        /// <summary>
        /// The format is passed on its own because a stream carries no file extension; the caller
        /// opens and supplies the stream.
        /// </summary>
        Task<BitmapSource> ReadImageFullSizePreviewAsync(Stream stream, FileExtension format, ImageGenerationOptions options, CancellationToken cancellation);
    }
}
