/*
 * Has the same shape as the provider but returns raw FileMetadata entries rather than a result
 * object, with CanGetMetadata testing the extension first.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;

namespace Connecter.Model
{
    public interface IFileMetadataReader
    {
        bool CanGetMetadata(FileExtension extension);
        Task<IEnumerable<FileMetadata>> GetMetadataAsync(FilePath filePath, CancellationToken cancellation);
    }
}
