/*
 * Declares asynchronous operations on Revit family files. It reads family types and details,
 * changes an rfa file preview, generates previews and type thumbnails, creates materials and
 * converts assets into a family. IsAvailable together with AvailabilityChanged lets callers track
 * whether the manager can be used.
 */
using Connecter.IO;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Model
{
    public interface IRevitFamiliesManager
    {
        bool IsAvailable { get; }

        event EventHandler AvailabilityChanged;

        /// <summary>
        /// Takes ServiceMode and ServiceCachingOptions, as GenerateFamilyTypesThumbnailAsync does.
        /// </summary>
        Task<GetRevitFamilyTypesResult> GetFamilyTypesAsync(FilePath familyFilePath, ServiceMode serviceMode, ServiceCachingOptions cachingOptions, System.Threading.CancellationToken cancellation);

        Task<GetFamilyDetailsResult> GetFamilyDetailsAsync(FilePath familyFilePath, System.Threading.CancellationToken cancellation);

        /// <summary>
        /// This method and the create and convert methods take no cancellation token and return
        /// RevitActionResult.
        /// </summary>
        Task<RevitActionResult> ChangeRfaFilePreviewAsync(FilePath familyFilePath);

        /// <summary>
        /// Takes a destination directory path alongside the family file.
        /// </summary>
        Task<GenerateRevitPreviewsInFolderResult> GenerateFamilyPreviewsAsync(FilePath familyFilePath, DirectoryPath destDirectoryPath, ServiceMode serviceMode, System.Threading.CancellationToken cancellation);

        Task<GenerateRevitFamilyTypesPreviewsResult> GenerateFamilyTypesThumbnailAsync(FilePath familyFilePath, ServiceMode serviceMode, ServiceCachingOptions cachingOptions, System.Threading.CancellationToken cancellation);

        Task<RevitActionResult> CreateMaterialAsync(FilePath materialLibraryFilePath, IEnumerable<CreateMaterialInRevitParams> materialParametersList);

        Task<RevitActionResult> ConvertAssetsToFamilyAsync(FilePath familyFilePath, IEnumerable<FilePath> assetFilePathsToConvert);
    }
}
