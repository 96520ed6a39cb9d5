/*
 * Declares a metadata source that reports per file extension whether it applies, then reads a
 * file's metadata asynchronously with cancellation.
 */
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;

namespace Connecter.Model
{
    public interface IFileMetadataProvider
    {
        bool CanGetMetadata(FileExtension extension);
        Task<GetFileMetadataResult> GetMetadataAsync(FilePath filePath, CancellationToken cancellation);
    }
}
