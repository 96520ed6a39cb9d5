/*
 * Extends IFileSystem with helpers that mostly take FilePath or DirectoryPath values, unwrap them
 * to FullPath and forward to the interface's string-based members. On top of that it adds retry
 * loops for reading, probing and deleting files. It also adds breadth-first walks of folder trees
 * that skip folders whose listing throws a path-too-long, access, security or IO error, and
 * Task.Run wrappers that move blocking existence, size and create checks to the thread pool. Each
 * walk keeps its own local queue and calls the caller's callback synchronously in visit order. The
 * only state the class holds is the constant retry count used by DeleteFilesAsync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter;
using Connecter.IO;
using sybelio.Diagnostics;

namespace sybelio.IO
{
    public static class FileSystemExtensions
    {
        /// <summary>
        /// Delete attempts per file in DeleteFilesAsync. Every failed attempt, the last one
        /// included, is followed by a 500 ms sleep, so a file that never deletes keeps one pool
        /// thread busy for 20 × 500 ms = 10 s before its failure is recorded.
        /// </summary>
        const int DeleteFileRetriesCount = 20;

        /// <summary>
        /// The fileSystem argument is not consulted; the check goes straight to DirectoryUtils, and
        /// a null or empty path returns false before DirectoryUtils is called.
        /// </summary>
        public static bool IsDirectory(this IFileSystem fileSystem, string path)
        {
            return !StringUtil.IsNullOrEmpty(path) && DirectoryUtils.IsDirectory(path);
        }

        /// <summary>
        /// Like most overloads in this class, this one only unwraps FullPath and forwards to the
        /// interface member of the same name, so all behaviour, including on a missing file, comes
        /// from that member.
        /// </summary>
        public static bool FileExists(this IFileSystem fileSystem, FilePath filePath)
        {
            return fileSystem.FileExists(filePath.FullPath);
        }

        /// <summary>
        /// calcHash is passed through unchanged; whatever hashing it triggers happens inside the
        /// interface's GetFileIdentity.
        /// </summary>
        public static FileIdentity GetFileIdentity(this IFileSystem fileSystem, FilePath filePath, bool calcHash)
        {
            return fileSystem.GetFileIdentity(filePath.FullPath, calcHash);
        }

        /// <summary>
        /// creates a directory if it does not exist
        /// </summary>
        /// <param name="fileSystem"></param>
        /// <param name="directoryFullPath"></param>
        /// <returns>
        /// true if the directory already exists or if the directory was created
        /// false if it did not exist and could not be created
        /// </returns>
        public static bool CreateDirectoryIfNotExists(this IFileSystem fileSystem, string directoryFullPath)
        {
            // The || short-circuits: CreateDirectory runs only when DirectoryExists reports false,
            // and its own result becomes the return value.
            return fileSystem.DirectoryExists(directoryFullPath) || fileSystem.CreateDirectory(directoryFullPath);
        }

        public static bool CreateDirectoryIfNotExists(this IFileSystem fileSystem, DirectoryPath directoryPath)
        {
            return CreateDirectoryIfNotExists(fileSystem, directoryPath.FullPath);
        }

        public static void WriteDataToFile(this IFileSystem fileSystem, string fileFullpath, byte[] fileData)
        {
            // FileMode.Create truncates an existing file or creates a new one, and FileShare.Read
            // lets other readers open it during the write but refuses writers. A null fileData
            // fails at fileData.Length, after the file has already been opened and so emptied or
            // created.
            using (FileStream fs = fileSystem.OpenFileStream(fileFullpath, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                fs.Write(fileData, 0, fileData.Length);
            }
        }

        public static void WriteDataToFile(this IFileSystem fileSystem, FilePath filePath, byte[] fileData)
        {
            WriteDataToFile(fileSystem, filePath.FullPath, fileData);
        }

        public static void MoveDirectory(this IFileSystem fileSystem, DirectoryPath oldPath, DirectoryPath newPath, bool overwriteIfExists)
        {
            fileSystem.MoveDirectory(oldPath.FullPath, newPath.FullPath, overwriteIfExists);
        }

        public static void CopyDirectory(this IFileSystem fileSystem, DirectoryPath sourceDirectoryPath, DirectoryPath destDirectoryPath, bool overwriteEnabled)
        {
            fileSystem.CopyDirectory(sourceDirectoryPath.FullPath, destDirectoryPath.FullPath, overwriteEnabled);
        }

        public static bool DirectoryExists(this IFileSystem fileSystem, DirectoryPath directoryPath)
        {
            return fileSystem.DirectoryExists(directoryPath.FullPath);
        }

        public static bool CreateDirectory(this IFileSystem fileSystem, DirectoryPath directoryPath)
        {
            return fileSystem.CreateDirectory(directoryPath.FullPath);
        }

        public static void CreateFile(this IFileSystem fileSystem, FilePath filePath, byte[] bytes)
        {
            fileSystem.CreateFile(filePath.FullPath, bytes);
        }

        public static void CopyFile(this IFileSystem fileSystem, string sourceFileFullPath, FilePath destFilePath, bool overwriteIfExists)
        {
            fileSystem.CopyFile(sourceFileFullPath, destFilePath.FullPath, overwriteIfExists);
        }

        /// <summary>
        /// Copies the file into the folder under its own name and returns the copy's path.
        /// copyWatermark is passed on as the overwrite flag.
        /// </summary>
        public static FilePath CopyFile(this IFileSystem fileSystem, FilePath sourceFilePath, DirectoryPath destDirectoryPath, bool copyWatermark)
        {
            // The destination keeps the source's file name with only the folder swapped; the
            // returned path is the one computed here, not read back from the file system.
            var destFilePath = sourceFilePath.ChangeDirectoryPath(destDirectoryPath);
            fileSystem.CopyFile(sourceFilePath.FullPath, destFilePath.FullPath, copyWatermark);
            return destFilePath;
        }

        public static bool DeleteDirectory(this IFileSystem fileSystem, DirectoryPath directoryPath, bool moveToRecycleBin = false, bool onlyIfEmpty = false)
        {
            return fileSystem.DeleteDirectory(directoryPath.FullPath, moveToRecycleBin, onlyIfEmpty);
        }

        /// <summary>
        /// Deletes the folder, first clearing read-only on its files when overrideReadOnly is set.
        /// Not recursively, only an empty folder is removed.
        /// </summary>
        public static bool DeleteDirectory(this IFileSystem fileSystem, string directoryFullPath, bool overrideReadOnly, bool recursively)
        {
            // A folder that does not exist counts as already deleted and reports success.
            if (!fileSystem.DirectoryExists(directoryFullPath))
            {
                return true;
            }

            if (overrideReadOnly)
            {
                // Read-only is cleared on files at every depth, even when recursively is false; if
                // the emptiness check below then returns false, the cleared flags are not
                // restored.
                foreach (var fileInfo in fileSystem.EnumerateFileInfos(directoryFullPath, "*", SearchOption.AllDirectories))
                {
                    if (fileInfo.IsReadOnly)
                    {
                        fileInfo.IsReadOnly = false;
                    }
                }
            }

            // Without recursion, any file or subfolder directly inside makes the method return
            // false and delete nothing. Files and subfolders are checked with two separate
            // listings.
            if (!recursively && (fileSystem.EnumerateFiles(directoryFullPath, "*", SearchOption.TopDirectoryOnly).Any() || fileSystem.EnumerateDirectories(directoryFullPath, SearchOption.TopDirectoryOnly).Any()))
            {
                return false;
            }

            // The third argument is !recursively, which in the interface's parameter order (as the
            // DirectoryPath overload above passes it) is onlyIfEmpty. A recursive call therefore
            // asks for a full delete, while a non-recursive one repeats the emptiness guard at the
            // interface level. The recycle bin is never used here.
            return fileSystem.DeleteDirectory(directoryFullPath, false, !recursively);
        }

        /// <summary>
        /// Copies the folder's files one at a time, each to the same relative place under the
        /// destination, checking for cancellation before each file.
        /// </summary>
        public static void CopyFilesOnByOne(this IFileSystem fileSystem, DirectoryPath sourceDirectoryPath, DirectoryPath destDirectoryPath, SearchOption searchOption, bool overwriteIfExists, CancellationToken cancellationToken)
        {
            foreach (var sourceFileFullPath in fileSystem.EnumerateFiles(sourceDirectoryPath.FullPath, "*", searchOption))
            {
                // Cancellation is checked before each copy, so a cancelled call throws
                // OperationCanceledException and leaves the files already copied in place; a copy
                // already in progress is not interrupted.
                cancellationToken.ThrowIfCancellationRequested();

                var sourceFilePath = FilePath.Create(sourceFileFullPath);
                // The file's folder is made relative to the source root and re-rooted under the
                // destination: with source root src and destination dest, a file in src/a/b lands
                // in dest/a/b. The destination folder is ensured before every copy rather than
                // once per folder, so each file gets its folder whatever order the files arrive
                // in.
                var destDirectory = destDirectoryPath.GetChildDirectoryPath(sourceDirectoryPath.GetChildSubPath(sourceFilePath.DirectoryPath));
                fileSystem.CreateDirectoryIfNotExists(destDirectory);
                fileSystem.CopyFile(sourceFilePath, destDirectory, overwriteIfExists);
            }
        }

        public static byte[] ReadFileBytes(this IFileSystem fileSystem, string fileFullPath)
        {
            // The whole file is buffered in memory. FileShare.Read lets the open succeed alongside
            // other readers, but the open is refused with an IOException while another handle has
            // the file open for writing, which is the case TryReadDataToStreamAsync retries.
            // ToArray copies the buffer, so the returned array outlives the disposed MemoryStream.
            using (var ms = new MemoryStream())
            {
                using (var fs = fileSystem.OpenFileStream(fileFullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    fs.CopyTo(ms);
                }

                return ms.ToArray();
            }
        }

        public static async Task<byte[]> ReadFileBytesAsync(this IFileSystem fileSystem, string fileFullPath)
        {
            using (var ms = new MemoryStream())
            {
                using (var fs = fileSystem.OpenFileStream(fileFullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // Only the copy is asynchronous; opening the stream above runs synchronously
                    // on the caller's thread. ConfigureAwait(false) lets the rest continue on any
                    // thread.
                    await fs.CopyToAsync(ms).ConfigureAwait(false);
                }

                return ms.ToArray();
            }
        }

        public static Task<byte[]> ReadFileBytesAsync(this IFileSystem fileSystem, FilePath filePath)
        {
            return ReadFileBytesAsync(fileSystem, filePath.FullPath);
        }

        /// <summary>
        /// Copies the whole file into memory. A file another process still holds locked (an
        /// IOException) is tried again after 500 ms, up to retriesCount more times; any other
        /// failure ends at once. Failures come back in the result, not as exceptions.
        /// </summary>
        public static async Task<ReadDataToStreamResult> TryReadDataToStreamAsync(this IFileSystem fileSystem, string fileFullPath, int retriesCount)
        {
            // The loop has no exit condition and ends only through one of the two returns. Take
            // retriesCount = 2 and a file that stays locked: attempts 0 and 1 each wait 500 ms,
            // then attempt 2 fails the filter (2 < 2 is false) and falls to the general catch.
            // That gives three reads and about 1 s of waiting. A retriesCount of zero or less
            // allows a single read.
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    // The bytes are wrapped in a new MemoryStream positioned at the start, so the
                    // caller reads the data from the beginning.
                    return ReadDataToStreamResult.Successful(new MemoryStream(await ReadFileBytesAsync(fileSystem, fileFullPath).ConfigureAwait(false)));
                }
                catch (IOException ex) when (attempt < retriesCount && !(ex is FileNotFoundException) && !(ex is DirectoryNotFoundException))
                {
                    // Reached only for IOExceptions other than FileNotFoundException and
                    // DirectoryNotFoundException, which derive from IOException but are excluded
                    // by the filter and fall to the general catch at once. Task.Delay waits
                    // without blocking a thread.
                    await Task.Delay(500).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Every other exception, and an IOException once the attempts run out, becomes
                    // a failed result; nothing is rethrown.
                    return ReadDataToStreamResult.Failed(ex);
                }
            }
        }

        public static Task<bool> FileExistsAsync(this IFileSystem fileSystem, string fullPath)
        {
            // These wrappers run the blocking call on the thread pool so an async caller does not
            // block on it. An exception from the call faults the returned task instead of being
            // thrown here.
            return Task.Run(() => fileSystem.FileExists(fullPath));
        }

        public static Task<bool> FileExistsAsync(this IFileSystem fileSystem, FilePath filePath)
        {
            return Task.Run(() => fileSystem.FileExists(filePath.FullPath));
        }

        public static Task<bool> DirectoryExistsAsync(this IFileSystem fileSystem, string directoryFullPath)
        {
            return Task.Run(() => fileSystem.DirectoryExists(directoryFullPath));
        }

        public static Task<bool> DirectoryExistsAsync(this IFileSystem fileSystem, DirectoryPath directoryPath)
        {
            return Task.Run(() => fileSystem.DirectoryExists(directoryPath.FullPath));
        }

        public static Task<long> GetFileSizeAsync(this IFileSystem fileSystem, string filePath)
        {
            // Length comes from GetFileInfo's result; if that call throws, the returned task
            // faults.
            return Task.Run(() => fileSystem.GetFileInfo(filePath).Length);
        }

        public static bool CanReadFile(this IFileSystem fileSystem, FilePath filePath)
        {
            return CanReadFile(fileSystem, filePath, CancellationToken.None);
        }

        public static bool CanReadFile(this IFileSystem fileSystem, FilePath filePath, CancellationToken cancellationToken)
        {
            // Defaults to five open attempts.
            return CanReadFile(fileSystem, filePath, 5, cancellationToken);
        }

        public static bool CanReadFile(this IFileSystem fileSystem, FilePath filePath, int retriesCount, CancellationToken cancellationToken)
        {
            // Each pass opens the file and reads one byte, and a success breaks out and returns
            // true. With retriesCount of zero or less the loop never runs and the method returns
            // true without touching the file.
            for (int i = 0; i < retriesCount; i++)
            {
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    using (var stream = fileSystem.OpenFileStream(filePath.FullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        // Reading a byte checks that reads actually work, not just the open. On an
                        // empty file ReadByte returns -1 without throwing, which still counts as
                        // readable.
                        stream.ReadByte();
                    }
                }
                catch (IOException ex)
                {
                    // Only IOException is retried; UnauthorizedAccessException is not an
                    // IOException and propagates to the caller. The failure is logged and false
                    // returned only on the last attempt. With the default of 5, the caller sits
                    // through four 50 ms sleeps, about 200 ms, before getting false.
                    if (i == retriesCount - 1)
                    {
                        Log.Error(ex, "could not get read access to the file within a reasonable time " + filePath);
                        return false;
                    }
                    else
                    {
                        // Thread.Sleep blocks the calling thread, and cancellation is noticed only
                        // at the top of the next pass.
                        Thread.Sleep(50);
                        continue;
                    }
                }

                break;
            }

            return true;
        }

        /// <summary>
        /// Deletes that file.
        /// </summary>
        /// <param name="fileSystem">The file system.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="moveToRecycleBin">if set to <c>true</c> [move to recycle bin].</param>
        public static bool DeleteFile(this IFileSystem fileSystem, FilePath filePath, bool moveToRecycleBin = false)
        {
            return fileSystem.DeleteFile(filePath.FullPath, moveToRecycleBin);
        }

        public static void SafelyEnumerateSubdirectories(this IFileSystem fileSystem, string directoryFullPath, SearchOption searchOption, Action <string> onDirectoryEnumerated)
        {
            // Breadth-first walk that reports subfolders but never the starting folder itself,
            // unlike SafelyEnumerateDirectories, which reports the start first.
            var dirsToVisit = new Queue <string>();
            dirsToVisit.Enqueue(directoryFullPath);

            while (dirsToVisit.Any())
            {
                string nextDir = dirsToVisit.Dequeue();
                var foundDirs = new List <string>();

                try
                {
                    // A folder's children are collected in full before any callback runs, so only
                    // listing errors reach the catch; an exception from onDirectoryEnumerated
                    // propagates whatever its type. If listing fails midway, the children already
                    // collected are dropped too.
                    foreach (string dir in fileSystem.EnumerateDirectories(nextDir, SearchOption.TopDirectoryOnly))
                    {
                        foundDirs.Add(dir);
                    }
                }
                catch (Exception ex)
                {
                    // If we can't enumerate the directory, keep crawling but leave the folder untouched
                    if (ex is PathTooLongException || ex is UnauthorizedAccessException || ex is System.Security.SecurityException || ex is IOException)
                    {
                        // A folder that cannot be listed is skipped: none of its children are
                        // reported or visited, and the walk moves on to the next queued folder.
                        // Other exception types still propagate.
                        continue;
                    }

                    throw;
                }

                foreach (string dir in foundDirs)
                {
                    onDirectoryEnumerated(dir);
                }

                if (searchOption == SearchOption.AllDirectories)
                {
                    // Only with AllDirectories are the children queued for their own listing; with
                    // TopDirectoryOnly the loop ends after the starting folder's direct children.
                    dirsToVisit.EnqueueRange(foundDirs);
                }
            }
        }

        public static void SafelyEnumerateSubdirectories(this IFileSystem fileSystem,
                                                         string directoryFullPath,
                                                         FilesFilter foldersExcludeFilter,
                                                         SearchOption searchOption,
                                                         Action <string> onDirectoryEnumerated)
        {
            var dirsToVisit = new Queue <string>();
            dirsToVisit.Enqueue(directoryFullPath);

            while (dirsToVisit.Any())
            {
                string nextDir = dirsToVisit.Dequeue();
                var foundDirs = new List <string>();

                try
                {
                    // The exclude filter is applied by EnumerateDirectories itself, so a folder it
                    // leaves out is neither reported nor descended into. Otherwise this overload
                    // behaves like the one above.
                    foreach (string dir in fileSystem.EnumerateDirectories(nextDir, foldersExcludeFilter, SearchOption.TopDirectoryOnly))
                    {
                        foundDirs.Add(dir);
                    }
                }
                catch (Exception ex)
                {
                    // If we can't enumerate the directory, keep crawling but leave the folder untouched
                    if (ex is PathTooLongException || ex is UnauthorizedAccessException || ex is System.Security.SecurityException || ex is IOException)
                    {
                        continue;
                    }

                    throw;
                }

                foreach (string dir in foundDirs)
                {
                    onDirectoryEnumerated(dir);
                }

                if (searchOption == SearchOption.AllDirectories)
                {
                    dirsToVisit.EnqueueRange(foundDirs);
                }
            }
        }

        public static void SafelyEnumerateDirectories(this IFileSystem fileSystem, string directoryFullPath, SearchOption searchOption, Action <string> onDirectoryEnumerated)
        {
            // Delegates to SafelyEnumerateDirectoriesCore, which reports the starting folder first
            // and then every subfolder it can reach.
            SafelyEnumerateDirectoriesCore(fileSystem, directoryFullPath, searchOption, onDirectoryEnumerated, thisDirectoryFullPath => fileSystem.EnumerateDirectories(thisDirectoryFullPath, SearchOption.TopDirectoryOnly));
        }

        public static Task SafelyEnumerateSubdirectoriesAsync(this IFileSystem fileSystem, DirectoryPath directoryPath, SearchOption searchOption, Func <DirectoryPath, Task> onDirectoryEnumeratedAsync)
        {
            // The whole walk runs on the thread pool. Each callback is awaited before the next
            // starts, so the returned task completes only after the last callback's task has
            // finished. The starting folder itself is not reported.
            return Task.Run(async () =>
                            {
                                if (searchOption == SearchOption.AllDirectories)
                                {
                                    var dirsToVisit = new Queue <string>();
                                    dirsToVisit.Enqueue(directoryPath.FullPath);

                                    while(dirsToVisit.Any())
                                    {
                                        try
                                        {
                                            var nextDir = dirsToVisit.Dequeue();

                                            // NOTE: don't use async methods here because it only awaits the task creation not the actual result!
                                            IEnumerable <string> dirPaths = fileSystem.EnumerateDirectories(nextDir, SearchOption.TopDirectoryOnly);

                                            // we are not checking excludedFolders here because i don't think that this is neccessary
                                            // this is solely a helper method which is used inside FileManager methods and there they 
                                            // are all checked
                                            foreach (var dirPath in dirPaths)
                                            {
                                                // Each child is queued before its callback is
                                                // awaited, and the callback runs inside the try. An
                                                // IOException or another of the four caught types
                                                // thrown by the callback is therefore treated like a
                                                // listing failure, and the rest of that folder's
                                                // children are neither reported nor queued.
                                                dirsToVisit.Enqueue(dirPath);
                                                await onDirectoryEnumeratedAsync(DirectoryPath.Create(dirPath)).ConfigureAwait(false);
                                            }
                                        }
                                        catch(Exception ex)
                                        {
                                            // Errors of these four types skip the current folder
                                            // and the walk carries on with the queue; other
                                            // exceptions fault the returned task.
                                            if(ex is PathTooLongException || ex is UnauthorizedAccessException || ex is System.Security.SecurityException || ex is IOException)
                                            {
                                                continue;
                                            }

                                            throw;
                                        }
                                    }
                                }
                                else if (searchOption == SearchOption.TopDirectoryOnly)
                                {
                                    try
                                    {
                                        IEnumerable <string> dirPaths = fileSystem.EnumerateDirectories(directoryPath.FullPath, SearchOption.TopDirectoryOnly);

                                        foreach (var dirPath in dirPaths)
                                        {
                                            await onDirectoryEnumeratedAsync(DirectoryPath.Create(dirPath)).ConfigureAwait(false);
                                        }
                                    }
                                    catch(Exception ex)
                                    {
                                        // With TopDirectoryOnly, a listing or callback error of
                                        // these four types ends the call quietly, leaving any
                                        // later children unreported.
                                        if(!(ex is PathTooLongException || ex is UnauthorizedAccessException || ex is System.Security.SecurityException || ex is IOException))
                                        {
                                            throw;
                                        }
                                    }
                                }
                            });
        }

        public static void SafelyEnumerateDirectories(this IFileSystem fileSystem,
                                                      string directoryFullPath,
                                                      FilesFilter foldersExcludeFilter,
                                                      SearchOption searchOption,
                                                      Action <string> onDirectoryEnumerated)
        {
            // Same as the overload above, except that the exclude filter is applied when listing
            // each folder, so excluded folders and everything under them are left out.
            SafelyEnumerateDirectoriesCore(fileSystem, directoryFullPath, searchOption, onDirectoryEnumerated, thisDirectoryFullPath => fileSystem.EnumerateDirectories(thisDirectoryFullPath, foldersExcludeFilter, SearchOption.TopDirectoryOnly));
        }

        public static void SafelyEnumerateFiles(this IFileSystem fileSystem,
                                                string directoryFullPath,
                                                FilesFilter filesFilter,
                                                FilesFilter folderNamesExcludeFilter,
                                                SearchOption searchOption,
                                                Action <IFileInfo> onFileEnumerated)
        {
            // Files are listed for each folder the directory walk reports, starting with
            // directoryFullPath itself, so TopDirectoryOnly yields only that folder's files. The
            // starting folder's callback runs outside the core's try, so an access or IO error
            // while listing its files reaches the caller. For subfolders the core catches such an
            // error, which also stops it reporting and queuing that folder's remaining siblings.
            SafelyEnumerateDirectories(fileSystem, directoryFullPath, folderNamesExcludeFilter, searchOption, thisDirectoryFullPath =>
                                                                                                              {
                                                                                                                  var finfos = fileSystem.EnumerateFileInfos(thisDirectoryFullPath, filesFilter, false, SearchOption.TopDirectoryOnly);

                                                                                                                  foreach (IFileInfo finfo in finfos)
                                                                                                                  {
                                                                                                                      onFileEnumerated(finfo);
                                                                                                                  }
                                                                                                              });
        }

        public static void SafelyEnumerateFiles(this IFileSystem fileSystem, string directoryFullPath, SearchOption searchOption, Action <IFileInfo> onFileEnumerated)
        {
            // Adapts the Action to the Func overload by always answering Continue, so this walk
            // never stops early.
            SafelyEnumerateFiles(fileSystem, directoryFullPath, searchOption, finfo =>
                                                                              {
                                                                                  onFileEnumerated(finfo);
                                                                                  return EnumerationAction.Continue;
                                                                              });
        }

        public static void SafelyEnumerateFiles(this IFileSystem fileSystem, DirectoryPath directoryPath, SearchOption searchOption, Action <IFileInfo> onFileEnumerated)
        {
            fileSystem.SafelyEnumerateFiles(directoryPath.FullPath, searchOption, onFileEnumerated);
        }

        public static void SafelyEnumerateFiles(this IFileSystem fileSystem, string directoryFullPath, SearchOption searchOption, Func <IFileInfo, EnumerationAction> onFileEnumerated)
        {
            // Breadth-first, starting folder included: each folder's files are reported before its
            // subfolders are listed and queued. Returning Stop from the callback ends the whole
            // walk at once and leaves the queued folders unvisited.
            Queue <string> dirToVisit = new Queue <string>();
            dirToVisit.Enqueue(directoryFullPath);

            while (dirToVisit.Any())
            {
                var nextDir = dirToVisit.Dequeue();

                try
                {
                    var infos = fileSystem.EnumerateFileInfos(nextDir, "*", SearchOption.TopDirectoryOnly);

                    foreach (var finfo in infos)
                    {
                        // The callback runs inside the try, so an exception of the four caught
                        // types from it is handled as a folder failure: the folder's remaining
                        // files are skipped and its subfolders are never queued.
                        var action = onFileEnumerated(finfo);
                        if (action == EnumerationAction.Stop)
                        {
                            return;
                        }
                    }

                    // traverse the directory hierarchy.
                    if (searchOption == SearchOption.AllDirectories)
                    {
                        // Subfolders are listed only after every file in this folder has been
                        // reported, so a failure while listing files also keeps this folder's
                        // subfolders out of the walk.
                        foreach (string dir in fileSystem.EnumerateDirectories(nextDir, SearchOption.TopDirectoryOnly))
                        {
                            dirToVisit.Enqueue(dir);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // there are numerous reasons why traversing a folder might fail,
                    // do not stop just because we can't get a filelist in a subdir,
                    // we still want to crawl
                    if (ex is PathTooLongException || ex is UnauthorizedAccessException || ex is System.Security.SecurityException || ex is IOException)
                    {
                        continue;
                    }

                    throw;
                }
            }
        }

        public static IEnumerable <DirectoryPath> EnumerateDirectoryPaths(this IFileSystem fileSystem, string directoryFullPath, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            // Lazy: paths are converted as the caller iterates, and listing errors surface then.
            // Unlike the Safely walks, nothing here skips unreadable folders.
            return fileSystem.EnumerateDirectories(directoryFullPath, searchOption).Select(p => StringUtil.ToDirectoryPath(p));
        }

        public static IEnumerable <DirectoryPath> EnumerateDirectoryPaths(this IFileSystem fileSystem, DirectoryPath directoryPath, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            return EnumerateDirectoryPaths(fileSystem, directoryPath.FullPath, searchOption);
        }

        /// <summary>
        /// Async form of the Func walk above. Callbacks are awaited one at a time in the same
        /// breadth-first order, and a Stop result returns before any further folder is listed.
        /// Folder listing itself stays synchronous.
        /// </summary>
        public static async Task SafelyEnumerateFilesAsync(this IFileSystem fileSystem, string directoryFullPath, SearchOption searchOption, Func <IFileInfo, Task <EnumerationAction>> onFileEnumeratedAsync)
        {
            Queue <string> dirToVisit = new Queue <string>();
            dirToVisit.Enqueue(directoryFullPath);

            while (dirToVisit.Any())
            {
                var nextDir = dirToVisit.Dequeue();

                try
                {
                    var infos = fileSystem.EnumerateFileInfos(nextDir, "*", SearchOption.TopDirectoryOnly);

                    foreach (var finfo in infos)
                    {
                        if (await onFileEnumeratedAsync(finfo).ConfigureAwait(false) == EnumerationAction.Stop)
                        {
                            return;
                        }
                    }

                    // traverse the directory hierarchy.
                    if (searchOption == SearchOption.AllDirectories)
                    {
                        foreach (string dir in fileSystem.EnumerateDirectories(nextDir, SearchOption.TopDirectoryOnly))
                        {
                            dirToVisit.Enqueue(dir);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // there are numerous reasons why traversing a folder might fail,
                    // do not stop just because we can't get a filelist in a subdir,
                    // we still want to crawl
                    if (ex is PathTooLongException || ex is UnauthorizedAccessException || ex is System.Security.SecurityException || ex is IOException)
                    {
                        continue;
                    }

                    throw;
                }
            }
        }

        public static Task DeleteFileAsync(this IFileSystem fileSystem, string fileFullPath, bool moveToRecycleBin = false)
        {
            // Goes through DeleteFilesAsync to share its retry loop. The result list is hidden
            // behind the plain Task, and DeleteFilesAsync records failures instead of throwing, so
            // this task completes normally even when the file could not be deleted.
            return DeleteFilesAsync(fileSystem, new[] {fileFullPath}, moveToRecycleBin);
        }

        public static Task DeleteFileAsync(this IFileSystem fileSystem, FilePath filePath, bool moveToRecycleBin = false)
        {
            return DeleteFileAsync(fileSystem, filePath.FullPath, moveToRecycleBin);
        }

        /// <summary>
        /// Deletes that folder if it is empty
        /// </summary>
        /// <param name="fileSystem">File system.</param>
        /// <param name="folderPath">Folder path.</param>
        public static void DeleteDirectoryIfEmpty(this IFileSystem fileSystem, DirectoryPath folderPath)
        {
            fileSystem.DeleteDirectoryIfEmpty(folderPath.FullPath);
        }

        /// <summary>
        /// Deletes that folder if it is empty
        /// </summary>
        /// <param name="fileSystem">File system.</param>
        /// <param name="folderFullPath">Folder path.</param>
        public static void DeleteDirectoryIfEmpty(this IFileSystem fileSystem, string folderFullPath)
        {
            // A missing folder is left alone without error.
            if (!fileSystem.DirectoryExists(folderFullPath))
            {
                return;
            }

            bool isFolderEmpty = !fileSystem.EnumerateFiles(folderFullPath, "*", SearchOption.TopDirectoryOnly).Any() && !fileSystem.EnumerateDirectories(folderFullPath, SearchOption.TopDirectoryOnly).Any();

            if (isFolderEmpty)
            {
                // Emptiness has already been checked, so the delete is requested without the
                // recycle bin and with onlyIfEmpty false, following the parameter order of the
                // DirectoryPath DeleteDirectory overload. Nothing is returned, so callers cannot
                // tell whether the folder was removed.
                fileSystem.DeleteDirectory(folderFullPath, false, false);
            }
        }

        public static Task <IEnumerable <FileDeleteResult>> DeleteFilesAsync(this IFileSystem fileSystem, IEnumerable <string> fileFullPaths, bool moveToRecycleBin = false)
        {
            Task <IEnumerable <FileDeleteResult>> task = null;

            // StartNew with TaskScheduler.Default runs the work on the thread pool regardless of
            // any scheduler current at the call, and no cancellation token is honoured. Files are
            // handled one after another, with one result per path in input order.
            task = Task.Factory.StartNew(() =>
                                         {
                                             // Empty input returns an empty sequence without any
                                             // delete attempt.
                                             if (!fileFullPaths.Any())
                                             {
                                                 return Enumerable.Empty <FileDeleteResult>();
                                             }

                                             var results = new List <FileDeleteResult>();

                                             foreach (var fileFullPath in fileFullPaths)
                                             {
                                                 bool       success = false;
                                                 Exception lastException = null;

                                                 for (int i = 0; i < DeleteFileRetriesCount; i++)
                                                 {
                                                     try
                                                     {
                                                         // Every exception type is caught and retried, not
                                                         // just IO errors, so a path that can never be
                                                         // deleted is still tried DeleteFileRetriesCount
                                                         // times before it is reported.
                                                         fileSystem.DeleteFile(fileFullPath, moveToRecycleBin);

                                                         success = true;
                                                         break;
                                                     }
                                                     catch (Exception ex)
                                                     {
                                                         lastException = ex;
                                                     }

                                                     // Reached only after a failed attempt, since a
                                                     // success breaks out first; the pool thread is
                                                     // blocked during the wait.
                                                     Thread.Sleep(TimeSpan.FromMilliseconds(500));
                                                 }

                                                 // A failed result carries only the exception from
                                                 // the last attempt.
                                                 var result = success ? FileDeleteResult.SuccessfulResult(fileFullPath) : FileDeleteResult.FailedResult(fileFullPath, lastException);

                                                 results.Add(result);
                                             }

                                             return results;
                                         },
                                         CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);

            return task;
        }

        public static Task <IEnumerable <FileDeleteResult>> DeleteFilesAsync(this IFileSystem fileSystem, IEnumerable <FilePath> filePaths, bool moveToRecycleBin = false)
        {
            // Select is lazy, so the FullPath projection runs again each time DeleteFilesAsync
            // walks the sequence.
            return fileSystem.DeleteFilesAsync(filePaths.Select(p => p.FullPath), moveToRecycleBin);
        }

        public static Task WriteDataToFileAsync(this IFileSystem fileSystem, FilePath filePath, byte[] fileData)
        {
            return WriteDataToFileAsync(fileSystem, filePath.FullPath, fileData);
        }

        /// <summary>
        /// Writes the data to a file. If the file doesn't exists then it will be created.
        /// </summary>
        /// <param name="fileSystem">File system.</param>
        /// <param name="fileFullpath">File fullpath.</param>
        /// <param name="fileData">File data.</param>
        public static async Task WriteDataToFileAsync(this IFileSystem fileSystem, string fileFullpath, byte[] fileData)
        {
            // Same open mode as WriteDataToFile: the file is replaced or created, and other
            // readers are allowed. The open is synchronous; only the write is awaited.
            using (FileStream fs = fileSystem.OpenFileStream(fileFullpath, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                await fs.WriteAsync(fileData, 0, fileData.Length).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Shared walk for both SafelyEnumerateDirectories overloads. getFilePathsFromDir returns a
        /// folder's immediate subfolders, since both callers pass an EnumerateDirectories call with
        /// TopDirectoryOnly, and any exclude filter is applied inside that delegate.
        /// </summary>
        static void SafelyEnumerateDirectoriesCore(IFileSystem fileSystem, string directoryFullPath, SearchOption searchOption, Action <string> onDirectoryEnumerated, Func <string, IEnumerable <string>> getFilePathsFromDir)
        {
            // yield first directory:
            onDirectoryEnumerated(directoryFullPath);

            // The starting folder is reported outside any try, so an exception from its callback
            // reaches the caller whatever its type. With TopDirectoryOnly, that single report is
            // all this method does.
            if (searchOption == SearchOption.AllDirectories)
            {
                var dirsToVisit = new Queue <string>();
                dirsToVisit.Enqueue(directoryFullPath);

                while (dirsToVisit.Any())
                {
                    try
                    {
                        // Each child is queued and then reported straight away, so reports come in
                        // breadth-first order, with parents before their children. The callback
                        // runs inside the try: one of the four caught exceptions from it ends this
                        // folder's listing, leaving its later children unreported and unvisited,
                        // and the walk moves to the next queued folder.
                        string       nextDir  = dirsToVisit.Dequeue();
                        IEnumerable <string> dirPaths = getFilePathsFromDir(nextDir);

                        foreach (string dirPath in dirPaths)
                        {
                            dirsToVisit.Enqueue(dirPath);
                            onDirectoryEnumerated(dirPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (ex is PathTooLongException || ex is UnauthorizedAccessException || ex is System.Security.SecurityException || ex is IOException)
                        {
                            // if exception, i.e. if no access to a subdirectory is possible, just continue the enumeration
                            continue;
                        }

                        throw;
                    }
                }
            }
        }

        public static Task <bool> CreateDirectoryIfNotExistsAsync(this IFileSystem fileSystem, string directoryFullPath)
        {
            // Runs the exists-then-create check on the thread pool; the task's bool is exactly
            // what CreateDirectoryIfNotExists returns.
            return Task.Run(() => CreateDirectoryIfNotExists(fileSystem, directoryFullPath));
        }

        public static Task <bool> CreateDirectoryIfNotExistsAsync(this IFileSystem fileSystem, DirectoryPath directoryPath)
        {
            return CreateDirectoryIfNotExistsAsync(fileSystem, directoryPath.FullPath);
        }
    }
}
