/*
 * Declares a cancellable async read of RendererInfo metadata from a file path.
 */
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;

namespace Connecter.Model
{
    public interface IC4dFilesManager
    {
        Task<ReadMetadataFromFileResult<RendererInfo>> GetActiveRendererAsync(FilePath filePath, CancellationToken cancellation);
    }
}
