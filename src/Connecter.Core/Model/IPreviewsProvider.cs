using Connecter.IO;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Connecter.Model
{
    /// <summary>
    /// Provides previews as a pure function that does not access the file system to either write or read previews. 
    /// 
    /// The generated and returned previews are complete however since the output is not provided as an image file the Open In feature may not work.
    /// </summary>
    public interface IPreviewsProvider
    {
        ///<summary>Supported Image Formats each using the Image file extension as key</summary>
        IReadOnlyList<FileExtension> SupportedImageFormats { get; }

        /// <summary>
        /// Flags default to Quality, so callers that need speed over fidelity must pass other flags
        /// explicitly.
        /// </summary>
        Task<ImageResult> GetThumbnailAsync(FilePath filePath, System.Threading.CancellationToken cancellation, ThumbnailGenerationFlags flags = ThumbnailGenerationFlags.Quality);

        Task<ImageResult> GetThumbnailAsync(ArchiveEntryPath archiveEntryPath, System.Threading.CancellationToken cancellation, ThumbnailGenerationFlags flags = ThumbnailGenerationFlags.Quality);

        /// <summary>
        /// The stream has no file name, so the format must be given to choose a decoder.
        /// </summary>
        Task<ThumbnailData> GetThumbnailAsync(Stream stream, FileExtension format, System.Threading.CancellationToken cancellation, ThumbnailGenerationFlags flags = ThumbnailGenerationFlags.Quality);

        Task<GeneratePreviewResult> GetFullSizeImageAsync(FilePath filePath, ImageGenerationOptions options, System.Threading.CancellationToken cancellation);

        Task<GeneratePreviewResult> GetFullSizeImageAsync(ArchiveEntryPath archiveEntryPath, ImageGenerationOptions options, System.Threading.CancellationToken cancellation);

        /// <summary>
        /// The result comes only from the stream, so no image file exists for features that open a
        /// path.
        /// </summary>
        Task<GeneratePreviewResult> GetFullSizeImageAsync(Stream stream, FileExtension format, ImageGenerationOptions options, System.Threading.CancellationToken cancellation);
    }
}
