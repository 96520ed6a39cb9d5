// Written for the build: the zip operations ArchivesApplicationService asks of the file system (no
// part holds them); extraction goes through Core's ExtractZipToDirectoryWithPolicyAction.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.Model.Archives
{
    internal static class FileSystemZipExtensions
    {
        /// <summary>
        /// Writes a new archive at zipFilePath holding each file at its root, under its own name.
        /// </summary>
        public static Task CreateZipAsync(this IFileSystem fileSystem, FilePath zipFilePath, IEnumerable<FilePath> filePaths)
        {
            return Task.Run(() =>
            {
                using (var stream = fileSystem.OpenFileStream(zipFilePath.FullPath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create))
                {
                    foreach (var filePath in filePaths)
                    {
                        archive.CreateEntryFromFile(filePath.FullPath, Path.GetFileName(filePath.FullPath));
                    }
                }
            });
        }

        /// <summary>
        /// Extracts every entry of the archive into the directory, conflicts settled by the policy.
        /// </summary>
        public static Task ExtractZipToDirectoryAsync(this IFileSystem fileSystem, FilePath zipFilePath, DirectoryPath directoryPath, IConflictingFilesPolicy conflictingFilesPolicy)
        {
            var prms = new ExtractZipToDirectoryWithPolicyActionParams(zipFilePath, directoryPath, AlwaysPassesZipEntriesFilter.Instance, conflictingFilesPolicy, ExtractArchiveOptions.None);
            return new ExtractZipToDirectoryWithPolicyAction(fileSystem, prms).ExecuteAsync();
        }

        /// <summary>
        /// Extracts only the listed entries of their archive into the directory.
        /// </summary>
        public static Task ExtractZipEntriesToDirectoryAsync(this IFileSystem fileSystem, ArchiveEntriesList entriesList, DirectoryPath directoryPath, IConflictingFilesPolicy conflictingFilesPolicy, ExtractArchiveOptions options)
        {
            var prms = new ExtractZipToDirectoryWithPolicyActionParams(entriesList.ArhiveFilePath, directoryPath, new ByEntryFullPathZipEntriesFilter(entriesList), conflictingFilesPolicy, options);
            return new ExtractZipToDirectoryWithPolicyAction(fileSystem, prms).ExecuteAsync();
        }
    }
}
