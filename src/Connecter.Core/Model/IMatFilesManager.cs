/*
 * Material operations on files, each taking a ServiceMode: reading materials and their details,
 * generating previews into a directory, and deleting, renaming, copying or moving materials.
 * IsAvailable and AvailabilityChanged expose availability and its changes.
 */
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.Model
{
    public interface IMatFilesManager
    {
        bool IsAvailable { get; }

        event System.EventHandler AvailabilityChanged;

        /// <summary>
        /// Only this call takes caching options.
        /// </summary>
        Task<GetMaterialsResult> GetMaterialsAsync(FilePath filePath, ServiceMode serviceMode, ServiceCachingOptions cachingOptions, CancellationToken cancellation);
        Task<GetMaterialsDetailsListResult> GetMaterialDetailsListAsync(FilePath filePath, ServiceMode serviceMode, CancellationToken cancellation);
        /// <summary>
        /// destDirectoryPath names the target directory for the previews built from filePath.
        /// </summary>
        Task<GeneratePreviewsResult> GeneratePreviewsAsync(FilePath filePath, DirectoryPath destDirectoryPath, ServiceMode serviceMode, CancellationToken cancellation);
        /// <summary>
        /// The edit operations below take no cancellation token, unlike the three calls above.
        /// </summary>
        Task<MatFileActionResult> DeleteMaterialAsync(FilePath filePath, IEnumerable<MaxMaterialDetails> materialDetailsList, ServiceMode serviceMode);
        Task<MatFileActionResult> RenameMaterialAsync(MaxMaterialDetails materialDetails, string newName, ServiceMode serviceMode);
        /// <summary>
        /// Copy and move take a source file, the materials to act on within it, and a destination
        /// file.
        /// </summary>
        Task<MatFileActionResult> CopyMaterialAsync(FilePath sourceFilePath, IEnumerable<MaxMaterialDetails> sourceMaterialDetailsList, FilePath destinationFilePath, ServiceMode serviceMode);
        Task<MatFileActionResult> MoveMaterialAsync(FilePath sourceFilePath, IEnumerable<MaxMaterialDetails> sourceMaterialDetailsList, FilePath destinationFilePath, ServiceMode serviceMode);
    }
}
