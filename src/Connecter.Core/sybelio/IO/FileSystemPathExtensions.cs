using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Connecter.IO;

namespace sybelio.IO
{
    /// <summary>
    /// IFileSystem operations on FilePath and DirectoryPath: opening streams, finding a free file
    /// name, writing a stream to a file and deleting a directory off the calling thread.
    /// </summary>
    public static class FileSystemPathExtensions
    {
        /// <summary>
        /// Opens an existing file for reading; other readers may open it too.
        /// </summary>
        public static FileStream OpenFileStreamForReading(this IFileSystem fileSystem, FilePath filePath)
        {
            return fileSystem.OpenFileStream(filePath.FullPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public static Task<FileStream> OpenFileStreamForReadingAsync(this IFileSystem fileSystem, FilePath filePath)
        {
            return Task.Run(() => fileSystem.OpenFileStreamForReading(filePath));
        }

        /// <summary>
        /// Creates the file, or empties it when it exists, for writing.
        /// </summary>
        public static FileStream OpenFileStreamForWriting(this IFileSystem fileSystem, FilePath filePath)
        {
            return fileSystem.OpenFileStream(filePath.FullPath, FileMode.Create, FileAccess.Write, FileShare.None);
        }

        /// <summary>
        /// True when the file's data is not on this machine (the file system marks it offline, as
        /// for cloud placeholders).
        /// </summary>
        public static bool IsFileOffline(this IFileSystem fileSystem, FilePath filePath)
        {
            var fileInfo = fileSystem.GetFileInfo(filePath.FullPath);
            return (fileInfo.Attributes & FileAttributes.Offline) == FileAttributes.Offline;
        }

        /// <summary>
        /// The path itself when no file is there, otherwise the first free "NAME (#)" beside it.
        /// </summary>
        public static FilePath GetNextAvailableFilePath(this IFileSystem fileSystem, FilePath filePath)
        {
            FilePath nextFilePath = filePath;

            int i = 0;
            string nameWithoutExtension = filePath.FileName.NameWithoutExtension;
            while (fileSystem.FileExists(nextFilePath.FullPath))
            {
                nextFilePath = filePath.ChangeNameOnly(string.Format("{0} ({1})", nameWithoutExtension, ++i));
            }

            return nextFilePath;
        }

        /// <summary>
        /// Copies the stream into a new file; an existing file is replaced only when asked,
        /// otherwise an IOException is thrown.
        /// </summary>
        public static async Task CreateFileAsync(this IFileSystem fileSystem, FilePath filePath, Stream content, bool replaceExisting)
        {
            var mode = replaceExisting ? FileMode.Create : FileMode.CreateNew;
            using (var output = fileSystem.OpenFileStream(filePath.FullPath, mode, FileAccess.Write, FileShare.None))
            {
                await content.CopyToAsync(output).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Copies the stream into a new file; see CreateFileAsync.
        /// </summary>
        public static void CreateFile(this IFileSystem fileSystem, FilePath filePath, Stream content, bool replaceExisting)
        {
            var mode = replaceExisting ? FileMode.Create : FileMode.CreateNew;
            using (var output = fileSystem.OpenFileStream(filePath.FullPath, mode, FileAccess.Write, FileShare.None))
            {
                content.CopyTo(output);
            }
        }

        /// <summary>
        /// Opens the file as a read-only zip archive for the callback; archive and stream are
        /// disposed when the callback's task completes.
        /// </summary>
        public static async Task OpenZipArchiveForReadingAsync(this IFileSystem fileSystem, FilePath filePath, Func<ZipArchive, Task> asyncAction)
        {
            using (var fileStream = await fileSystem.OpenFileStreamForReadingAsync(filePath).ConfigureAwait(false))
            using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Read))
                await asyncAction(archive).ConfigureAwait(false);
        }

        /// <summary>
        /// Synchronous form: the archive and its stream are disposed when the callback returns.
        /// </summary>
        public static TResult OpenZipArchiveForReading<TResult>(this IFileSystem fileSystem, FilePath filePath, Func<ZipArchive, TResult> action)
        {
            using (var fileStream = fileSystem.OpenFileStreamForReading(filePath))
            using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Read))
                return action(archive);
        }

        public static async Task<TResult> OpenZipArchiveForReadingAsync<TResult>(this IFileSystem fileSystem, FilePath filePath, Func<ZipArchive, Task<TResult>> asyncAction)
        {
            using (var fileStream = await fileSystem.OpenFileStreamForReadingAsync(filePath).ConfigureAwait(false))
            using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Read))
                return await asyncAction(archive).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes the directory and its content on a pool thread. When failOnDeletionFailure is
        /// false a failure is swallowed and reported as false.
        /// </summary>
        public static Task<bool> DeleteDirectoryAsync(this IFileSystem fileSystem, DirectoryPath directoryPath, bool moveToRecycleBin = false, bool failOnDeletionFailure = true)
        {
            return Task.Run(() =>
            {
                try
                {
                    return fileSystem.DeleteDirectory(directoryPath.FullPath, moveToRecycleBin);
                }
                catch (Exception) when (!failOnDeletionFailure)
                {
                    return false;
                }
            });
        }
    }
}
