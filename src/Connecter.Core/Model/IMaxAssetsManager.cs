/*
 * Reads assets from files or streams for supported extensions, and writes updates, removals and
 * analyses back, mostly in batches that return per-file results.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using System.IO;

namespace Connecter.Model
{
    public interface IMaxAssetsManager
    {
        IEnumerable<FileExtension> SupportedExtensions { get; }
        bool SupportsExtension(FileExtension extension);

        Task<GetMaxAssetsFromFileResult> GetAssetsFromFileAsync(FilePath filePath, CancellationToken cancellation);
        /// <summary>
        /// The stream overload needs a format because a stream carries no extension.
        /// </summary>
        Task<GetMaxAssetsFromStreamResult> GetAssetsFromStreamAsync(Stream stream, FileExtension format, CancellationToken cancellation);
        Task<IEnumerable<GetMaxAssetsFromFileResult>> GetAssetsFromFilesAsync(IEnumerable<FilePath> filePaths, CancellationToken cancellation);

        Task<IEnumerable<UpdateMaxAssetsResult>> UpdateAssetsInFilesAsync(IEnumerable<IMaxAssets> assets);
        /// <summary>
        /// Removal takes individual metadata entries rather than whole IMaxAssets groups, yet
        /// returns the same result type as updates.
        /// </summary>
        Task<IEnumerable<UpdateMaxAssetsResult>> RemoveAssetsFromFilesAsync(IEnumerable<IMaxAssetMetadata> assetsMetadata);
        Task<AnalyzeMaxAssetsResult> AnalyzeMaxAssetsAsync(IEnumerable<IMaxAssetMetadata> assetsMetadata, CancellationToken cancellation);
    }
}
