// Written for the build: the IFileSystem operations on text, FilePath/DirectoryPath, zip archives
// and drives that the 005/008 components call and no part holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Connecter.IO;

namespace sybelio.IO
{
    public static class FileSystemTextAndPathExtensions
    {
        private static readonly Encoding TextEncoding = new UTF8Encoding(false);

        public static string ReadTextFromFile(this IFileSystem fileSystem, string fileFullPath)
        {
            using (var stream = fileSystem.OpenFileStream(fileFullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var reader = new StreamReader(stream, TextEncoding, true))
                return reader.ReadToEnd();
        }

        public static string ReadTextFromFile(this IFileSystem fileSystem, FilePath filePath)
        {
            return fileSystem.ReadTextFromFile(filePath.FullPath);
        }

        public static async Task<string> ReadTextFromFileAsync(this IFileSystem fileSystem, FilePath filePath)
        {
            using (var stream = fileSystem.OpenFileStream(filePath.FullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var reader = new StreamReader(stream, TextEncoding, true))
                return await reader.ReadToEndAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Writes the text as UTF-8 (no byte order mark), replacing the file.
        /// </summary>
        public static void WriteDataToFile(this IFileSystem fileSystem, FilePath filePath, string text)
        {
            fileSystem.WriteDataToFile(filePath, TextEncoding.GetBytes(text));
        }

        public static byte[] ReadFileBytes(this IFileSystem fileSystem, FilePath filePath)
        {
            return fileSystem.ReadFileBytes(filePath.FullPath);
        }

        /// <summary>
        /// Writes the bytes only when no file is there; true when the file was created.
        /// </summary>
        public static bool CreateFileIfNotExists(this IFileSystem fileSystem, FilePath filePath, byte[] bytes)
        {
            if (fileSystem.FileExists(filePath.FullPath))
            {
                return false;
            }

            fileSystem.CreateDirectoryIfNotExists(filePath.DirectoryPath);
            fileSystem.CreateFile(filePath.FullPath, bytes);
            return true;
        }

        public static bool CopyFile(this IFileSystem fileSystem, FilePath sourceFilePath, FilePath destFilePath)
        {
            return fileSystem.CopyFile(sourceFilePath.FullPath, destFilePath.FullPath);
        }

        public static void CopyFile(this IFileSystem fileSystem, FilePath sourceFilePath, FilePath destFilePath, bool overwriteIfExists)
        {
            fileSystem.CopyFile(sourceFilePath.FullPath, destFilePath.FullPath, overwriteIfExists);
        }

        /// <summary>
        /// Moves the file into the folder under its own name and returns its new path.
        /// </summary>
        public static FilePath MoveFile(this IFileSystem fileSystem, FilePath filePath, DirectoryPath destDirectoryPath, bool overwriteIfExists)
        {
            var destFilePath = filePath.ChangeDirectoryPath(destDirectoryPath);
            fileSystem.MoveFile(filePath.FullPath, destFilePath.FullPath, overwriteIfExists);
            return destFilePath;
        }

        public static FileIdentity GetFileIdentity(this IFileSystem fileSystem, FilePath filePath)
        {
            return fileSystem.GetFileIdentity(filePath.FullPath);
        }

        public static Task<FilePath> GetNextAvailableFilePathAsync(this IFileSystem fileSystem, FilePath filePath)
        {
            return Task.Run(() => fileSystem.GetNextAvailableFilePath(filePath));
        }

        public static IEnumerable<FilePath> EnumerateFilePaths(this IFileSystem fileSystem, DirectoryPath directoryPath, string searchPattern, SearchOption searchOption)
        {
            return fileSystem.EnumerateFiles(directoryPath.FullPath, searchPattern, searchOption).Select(FilePath.Create);
        }

        public static IEnumerable<FilePath> EnumerateFilePaths(this IFileSystem fileSystem, DirectoryPath directoryPath, SearchOption searchOption)
        {
            return fileSystem.EnumerateFilePaths(directoryPath, "*", searchOption);
        }

        public static void SafelyEnumerateSubdirectories(this IFileSystem fileSystem, DirectoryPath directoryPath, SearchOption searchOption, Action<DirectoryPath> onDirectoryEnumerated)
        {
            fileSystem.SafelyEnumerateSubdirectories(directoryPath.FullPath, searchOption, d => onDirectoryEnumerated(DirectoryPath.Create(d)));
        }

        /// <summary>
        /// The subfolders the safe walk reports (folders that cannot be listed are skipped), in
        /// the order it reports them.
        /// </summary>
        public static IEnumerable<DirectoryPath> SafelyEnumerateSubdirectories(this IFileSystem fileSystem, DirectoryPath directoryPath, SearchOption searchOption)
        {
            var directories = new List<DirectoryPath>();
            fileSystem.SafelyEnumerateSubdirectories(directoryPath, searchOption, directories.Add);
            return directories;
        }

        /// <summary>
        /// Reports the files passing the filter in the folder (and, with AllDirectories, in its
        /// subfolders) until the callback answers Stop. Folders that cannot be listed are skipped.
        /// </summary>
        public static void SafelyEnumerateFilePaths(this IFileSystem fileSystem, DirectoryPath directoryPath, FilesFilter filesFilter, SearchOption searchOption, Func<FilePath, EnumerationAction> onFileEnumerated)
        {
            var directories = new List<string> { directoryPath.FullPath };
            if (searchOption == SearchOption.AllDirectories)
            {
                fileSystem.SafelyEnumerateSubdirectories(directoryPath.FullPath, searchOption, directories.Add);
            }

            foreach (string directory in directories)
            {
                string[] files;
                try
                {
                    files = fileSystem.EnumerateFiles(directory, filesFilter, false, SearchOption.TopDirectoryOnly).ToArray();
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is System.Security.SecurityException)
                {
                    continue;
                }

                foreach (string file in files)
                {
                    if (onFileEnumerated(FilePath.Create(file)) == EnumerationAction.Stop)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Creates the folder when missing; disposing the scope deletes it.
        /// </summary>
        public static DirectoryUsageScope GetOrCreateDirectoryForTemporaryUse(this IFileSystem fileSystem, DirectoryPath directoryPath)
        {
            fileSystem.CreateDirectoryIfNotExists(directoryPath);
            return new DirectoryUsageScope(fileSystem, directoryPath);
        }

        /// <summary>
        /// True when the file can be opened for reading now (it exists and nothing holds it
        /// exclusively).
        /// </summary>
        public static bool CanOpenStreamForReadingOnFile(this IFileSystem fileSystem, FilePath filePath)
        {
            try
            {
                using (fileSystem.OpenFileStream(filePath.FullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// True when every existing file among the paths can be opened exclusively now.
        /// </summary>
        public static bool CanAcquireLockOnAllFiles(this IFileSystem fileSystem, IEnumerable<string> fileFullPaths)
        {
            foreach (string fileFullPath in fileFullPaths)
            {
                if (!fileSystem.FileExists(fileFullPath))
                {
                    continue;
                }

                try
                {
                    using (fileSystem.OpenFileStream(fileFullPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    {
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Zips every file under the folder, entries named by their path relative to it.
        /// </summary>
        public static void CreateZipFromDirectory(this IFileSystem fileSystem, DirectoryPath directoryPath, FilePath zipFilePath)
        {
            string root = directoryPath.FullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string[] files = fileSystem.EnumerateFiles(directoryPath.FullPath, "*", SearchOption.AllDirectories).ToArray();

            using (var zipStream = fileSystem.OpenFileStreamForWriting(zipFilePath))
            using (var archive = new ZipArchive(zipStream, ZipArchiveMode.Create))
            {
                foreach (string file in files)
                {
                    string entryName = file.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/');
                    using (var entryStream = archive.CreateEntry(entryName).Open())
                    using (var fileStream = fileSystem.OpenFileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                        fileStream.CopyTo(entryStream);
                }
            }
        }

        /// <summary>
        /// Extracts the archive into the folder; an existing file is replaced only when asked,
        /// otherwise an IOException is thrown.
        /// </summary>
        public static void ExtractZipToDirectory(this IFileSystem fileSystem, FilePath zipFilePath, DirectoryPath directoryPath, bool overwriteExistingFiles)
        {
            fileSystem.OpenZipArchiveForReading(zipFilePath, archive =>
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string destPath = Path.Combine(directoryPath.FullPath, entry.FullName);
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        fileSystem.CreateDirectoryIfNotExists(destPath);
                        continue;
                    }

                    fileSystem.CreateDirectoryIfNotExists(Path.GetDirectoryName(destPath));
                    FileMode mode = overwriteExistingFiles ? FileMode.Create : FileMode.CreateNew;
                    using (var entryStream = entry.Open())
                    using (var fileStream = fileSystem.OpenFileStream(destPath, mode, FileAccess.Write))
                        entryStream.CopyTo(fileStream);
                }

                return true;
            });
        }

        /// <summary>
        /// The root folder of every drive of this machine.
        /// </summary>
        public static IEnumerable<DirectoryPath> GetRootDrivePaths(this IFileSystem fileSystem)
        {
            return DriveInfo.GetDrives().Select(d => DirectoryPath.Create(d.RootDirectory.FullName)).ToArray();
        }
    }
}
