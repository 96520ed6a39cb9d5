/*
 * Declares image queries for size, metadata, info and keywords in two forms. Stream calls return
 * plain or ActionResult values, and FilePath calls return file-reading result types. Extension
 * checks tell which files support keywords or metadata.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;

namespace Connecter.Model
{
    public interface IImageFilesManager
    {
        IReadOnlyList<FileExtension> SupportedKeywordFormats { get; }

        bool IsImage(FileExtension extension);
        bool CanGetKeywordsForExtension(FileExtension extension);
        bool CanReadMetadataForExtension(FileExtension extension);

        /// <summary>
        /// Of the stream overloads, only GetImageInfoAsync takes a format, so size and metadata
        /// have to be read from the stream's content alone.
        /// </summary>
        Task<Size> GetImageSizeAsync(Stream stream, CancellationToken cancellation);
        Task<ActionResult<IEnumerable<FileMetadata>>> GetImageMetadataAsync(Stream stream, CancellationToken cancellation);
        Task<ActionResult<ImageInfo>> GetImageInfoAsync(Stream stream, FileExtension format, CancellationToken cancellation);
        Task<ReadMetadataFromFileResult<Size>> GetImageSizeAsync(FilePath filePath, CancellationToken cancellation);
        /// <summary>
        /// The only synchronous read here: keywords are returned directly, with no cancellation
        /// token.
        /// </summary>
        ReadMetadataFromFileResult<IEnumerable<string>> GetKeywords(FilePath filePath);
        Task<GetFileMetadataResult> GetImageMetadataAsync(FilePath filePath, CancellationToken cancellation);
        Task<GetImageFileInfoResult> GetImageInfoAsync(FilePath filePath, CancellationToken cancellation);
        /// <summary>
        /// Takes an item rather than a path and returns an item-specific result type.
        /// </summary>
        Task<GetItemImageFileInfoResult> GetImageFileInfoAsync(BusinessObjects.IBaseItem item, CancellationToken cancellation);
    }
}
