/*
 * Declares audio checks by file extension and cancellable async metadata reads from a file path or
 * an open stream. The stream read returns an ActionResult that wraps FileMetadata entries.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;

namespace Connecter.Model
{
    public interface IAudioFilesManager
    {
        bool IsAudio(FileExtension extension);
        bool CanGetMetadata(FileExtension extension);
        Task<GetFileMetadataResult> GetMetadataAsync(FilePath filePath, CancellationToken cancellation);
        Task<ActionResult<IEnumerable<FileMetadata>>> GetMetadataAsync(Stream stream, CancellationToken cancellation);
    }
}
