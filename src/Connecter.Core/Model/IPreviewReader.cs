/*
 * Declares a preview reader that reports the file extensions it handles and a priority, and reads
 * either a thumbnail or a full-size BitmapSource from a file path asynchronously with
 * cancellation.
 */
using Connecter.IO;
using sybelio;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Model
{
    public interface IPreviewReader : IImageFilePreviewReader
    {
        IEnumerable<FileExtension> AllSupportedExtensions { get; }

        PreviewReaderPriority Priority { get; }

        bool CanRead(FileExtension ext);

        Task<ThumbnailData> ReadThumbnailAsync(FilePath filePath, ThumbnailGenerationOptions options, System.Threading.CancellationToken cancellation);

        Task<System.Windows.Media.Imaging.BitmapSource> ReadFullSizeImageAsync(FilePath filePath, ImageGenerationOptions options, System.Threading.CancellationToken cancellation);

        /// <summary>
        /// Carries the file extensions whose preview generation changed.
        /// </summary>
        event SingleValueArgsEventHandler<IEnumerable<FileExtension>> PreviewsGenerationChanged;
    }
}
