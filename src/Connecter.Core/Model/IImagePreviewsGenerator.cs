/*
 * Declares thumbnail and full-size preview generation, either from a file path or from a stream
 * plus format, with SupportedImageFormats listing the formats it accepts.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;

namespace Connecter.Model
{
    public interface IImagePreviewsGenerator
    {
        IReadOnlyList<FileExtension> SupportedImageFormats { get; }
        /// <summary>
        /// The flags default to Quality; the cancellation token sits before them so the optional
        /// parameter can stay last.
        /// </summary>
        Task<ThumbnailData> GenerateImageThumbnailPreviewAsync(FilePath filePath, CancellationToken cancellation,  ThumbnailGenerationFlags flags = ThumbnailGenerationFlags.Quality);
        Task<GeneratePreviewResult> GenerateImageFullSizePreviewAsync(FilePath filePath, ImageGenerationOptions options, CancellationToken cancellation);
        Task<ThumbnailData> GenerateImageThumbnailPreviewAsync(Stream stream, FileExtension format, CancellationToken cancellation, ThumbnailGenerationFlags flags = ThumbnailGenerationFlags.Quality);
        /// <summary>
        /// Full-size output is wrapped in GeneratePreviewResult, while thumbnails come back as
        /// ThumbnailData directly.
        /// </summary>
        Task<GeneratePreviewResult> GenerateImageFullSizePreviewAsync(Stream stream, FileExtension format, ImageGenerationOptions options, CancellationToken cancellation);
    }
}
