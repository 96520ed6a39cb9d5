/*
 * Declares async archive operations: a format check by FileExtension, archiving a set of file
 * paths, and extraction. Extraction works on one or many archives, or on an ArchiveEntriesList,
 * with or without an explicit destination directory. The entry-list overloads also take
 * ExtractArchiveOptions, which defaults to None.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Connecter.IO;

namespace Connecter.Model
{
    public interface IArchivesApplicationService
    {
        bool SupportsFormat(FileExtension format);

        Task ArchiveAssetsAsync(IEnumerable<FilePath> filePaths);

        Task ExtractAsync(FilePath filePath);
        Task ExtractAsync(IEnumerable<FilePath> filePaths);

        Task ExtractAsync(FilePath filePath, DirectoryPath destDirectoryPath);

        Task ExtractAsync(ArchiveEntriesList entriesList, ExtractArchiveOptions options = ExtractArchiveOptions.None);
        Task ExtractAsync(ArchiveEntriesList entriesList, DirectoryPath destDirectoryPath, ExtractArchiveOptions options = ExtractArchiveOptions.None);
    }
}
