/*
 * Reads a file's version string, renderer info and scene info, each from either a stream or a file
 * path, wrapped in ReadMetadataFromFileResult.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;

namespace Connecter.Model
{
    public interface IMaxFilesManager
    {
        Task<ReadMetadataFromFileResult<string>> GetMaxFileVersionAsync(Stream stream, CancellationToken cancellation);
        Task<ReadMetadataFromFileResult<string>> GetMaxFileVersionAsync(FilePath filePath, CancellationToken cancellation);
        Task<ReadMetadataFromFileResult<RendererInfo>> GetMaxFileRendererAsync(Stream stream, CancellationToken cancellation);
        Task<ReadMetadataFromFileResult<RendererInfo>> GetMaxFileRendererAsync(FilePath filePath, CancellationToken cancellation);
        Task<ReadMetadataFromFileResult<ISceneInfo>> GetMaxFileSceneInfoAsync(Stream stream, CancellationToken cancellation);
        Task<ReadMetadataFromFileResult<ISceneInfo>> GetMaxFileSceneInfoAsync(FilePath filePath, CancellationToken cancellation);

        /// <summary>
        /// Scene info is the only query that also has an item overload.
        /// </summary>
        Task<ReadMetadataFromFileResult<ISceneInfo>> GetMaxFileSceneInfoAsync(BusinessObjects.IBaseItem item, CancellationToken cancellation);
    }
}
