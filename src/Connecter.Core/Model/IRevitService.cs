/*
 * Declares asynchronous calls to Revit: querying active projects and documents, importing assets,
 * loading families or named family types into a project, and dumping document elements by
 * settings.
 */
using Connecter.IO;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Model
{
    public interface IRevitService
    {
        /// <summary>
        /// This is a startup notification
        /// </summary>
        Task<GetActiveProjectsResult> GetActiveProjectsAsync(System.Threading.CancellationToken cancellation);

        /// <summary>
        /// This is a startup notification
        /// </summary>
        Task<GetActiveRevitDocumentsResult> GetActiveDocumentsAsync(System.Threading.CancellationToken cancellation);

        /// <summary>
        /// Import and load calls take a sessionGuid and no cancellation token.
        /// </summary>
        Task ImportAssetsAsync(IEnumerable<FilePath> filePath, Guid sessionGuid);

        Task<LoadFamilyInProjectResult> LoadFamilyInProjectAsync(FilePath familyFilePath, Guid sessionGuid);

        /// <summary>
        /// Batch and single loads share the LoadFamilyInProjectResult return type.
        /// </summary>
        Task<LoadFamilyInProjectResult> LoadFamiliesInProjectAsync(IEnumerable<FilePath> familyFilePaths, Guid sessionGuid);

        /// <summary>
        /// familyTypeName names a type within the family at familyFilePath; the plural overload
        /// takes many names.
        /// </summary>
        Task<LoadFamilyInProjectResult> LoadFamilyTypeInProjectAsync(FilePath familyFilePath, string familyTypeName, Guid sessionGuid);

        Task<LoadFamilyInProjectResult> LoadFamilyTypesInProjectAsync(FilePath familyFilePath, IEnumerable<string> familyTypeNames, Guid sessionGuid);

        Task DumpElementsFromDocumentAsync(DumpRevitElementsSettings settings);
    }
}
