/*
 * Declares a video extension check and cancellable metadata reads from either a file path or a
 * stream.
 */
using Connecter.IO;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Model
{
    public interface IVideoFilesManager
    {
        bool IsVideo(FileExtension extension);

        Task<GetFileMetadataResult> GetMetadataAsync(FilePath filePath, System.Threading.CancellationToken cancellation);

        /// <summary>
        /// The stream overload returns an ActionResult of FileMetadata items instead of
        /// GetFileMetadataResult.
        /// </summary>
        Task<ActionResult<IEnumerable<FileMetadata>>> GetMetadataAsync(System.IO.Stream stream, System.Threading.CancellationToken cancellation);
    }
}
