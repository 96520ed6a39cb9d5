/*
 * Wraps file and directory operations behind IFileSystem: the public methods work through
 * protected virtual Core methods that call System.IO, the Visual Basic FileIO helpers or the
 * project's FileUtils and DirectoryUtils, so a subclass can replace the file system by overriding
 * that Core layer. Filtered listings, batch copies and batch deletes are built on top of those
 * virtual methods, so an override of a base listing or copy also changes them. Most copy overloads
 * first call EnsurePath to create the destination folder. Batch operations return the paths that
 * failed instead of stopping. The class keeps no fields, so calls need no particular order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using Microsoft.VisualBasic.FileIO;
using SearchOption = System.IO.SearchOption;

namespace sybelio.IO
{
    /// <summary>
    /// Class to abstract the file system funcionallity, can be used to make all your tests independent of the actual file system
    /// </summary>
    public class FileSystem : IFileSystem
    {

        #region FILE

        /// <summary>
        /// Determines if the represented file exists
        /// </summary>
        public bool FileExists(string fullPath)
        {
            return FileExistsCore(fullPath);
        }

        /// <summary>
        /// Determines if the represented directory exists
        /// </summary>
        public bool DirectoryExists(string fullPath)
        {
            return DirectoryExistsCore(fullPath);
        }

        public IFileInfo GetFileInfo(string fullPath)
        {
            return GetFileInfoCore(fullPath);
        }

        public IDirectoryInfo GetDirectoryInfo(string fullPath)
        {
            return GetDirectoryInfoCore(fullPath);
        }

        /// <summary>
        /// With calcHash false the identity carries an empty hash and only size and last write time
        /// are read; see GetFileIdentityCore.
        /// </summary>
        public FileIdentity GetFileIdentity(string fullPath, bool calcHash = false)
        {
            return GetFileIdentityCore(fullPath, calcHash);
        }

        public string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            return GetFilesCore(path, searchPattern, searchOption);
        }

        /// <summary>
        /// Lists every file with the pattern *.* and then matches only the bare file name, without
        /// its folder, against the filter. isExcludeFilter true keeps files the filter does not
        /// contain, and false keeps only those it contains. The whole list is read before
        /// filtering, so this returns an array, unlike the lazy EnumerateFiles overload.
        /// </summary>
        public string[] GetFiles(string path, FilesFilter filter, bool isExcludeFilter, SearchOption searchOption)
        {
            var allFiles = GetFilesCore(path, "*.*", searchOption);
            var filteredFiles = isExcludeFilter ? allFiles.Where(file => !filter.ContainsFile(Path.GetFileName(file))) : allFiles.Where(file => filter.ContainsFile(Path.GetFileName(file)));

            return filteredFiles.ToArray();
        }

        public FileStream OpenFileStream(string fullPath, FileMode mode)
        {
            return OpenFileStreamCore(fullPath, mode);
        }

        public FileStream OpenFileStream(string fullPath, FileMode mode, FileAccess access)
        {
            return OpenFileStreamCore(fullPath, mode, access);
        }

        public FileStream OpenFileStream(string fullPath, FileMode mode, FileAccess access, FileShare share)
        {
            return OpenFileStreamCore(fullPath, mode, access, share);
        }

        public FileStream OpenFileStream(string fullPath, FileMode mode, FileAccess access, FileShare share, int bufferSize)
        {
            return OpenFileStreamCore(fullPath, mode, access, share, bufferSize);
        }

        public FileStream OpenFileStream(string fullPath, FileMode mode, FileAccess access, FileShare share, int bufferSize, FileOptions options)
        {
            return OpenFileStreamCore(fullPath, mode, access, share, bufferSize, options);
        }

        public FileStream OpenFileStream(string fullPath, FileMode mode, FileSystemRights rights, FileShare share, int bufferSize, FileOptions options)
        {
            return OpenFileStreamCore(fullPath, mode, rights, share, bufferSize, options);
        }

        public FileStream OpenFileStream(string fullPath, FileMode mode, FileSystemRights rights, FileShare share, int bufferSize, FileOptions options, FileSecurity fileSecurity)
        {
            return OpenFileStreamCore(fullPath, mode, rights, share, bufferSize, options, fileSecurity);
        }

        public IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption)
        {
            return EnumerateFilesCore(path, searchPattern, searchOption);
        }

        public IEnumerable<string> EnumerateFiles(string path, FilesFilter filter, bool isExcludeFilter, SearchOption searchOption)
        {
            return EnumerateFilesCore(path, filter, isExcludeFilter, searchOption);
        }

        public IEnumerable<IFileInfo> EnumerateFileInfos(string path, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            return EnumerateFileInfosCore(path, searchPattern, searchOption);
        }

        /// <summary>
        /// isExcludeFilter defaults to true here, so a caller passing only a filter gets the files
        /// the filter does not contain.
        /// </summary>
        public IEnumerable<IFileInfo> EnumerateFileInfos(string path, FilesFilter filter, bool isExcludeFilter = true, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            return EnumerateFileInfosCore(path, filter, isExcludeFilter, searchOption);
        }

        public IEnumerable<string> EnumerateDirectories(string path, SearchOption searchOption)
        {
            return EnumerateDirectoriesCore(path, searchOption);
        }

        /// <summary>
        /// The filter here can only exclude folders by name; there is no include mode, unlike the
        /// file overloads.
        /// </summary>
        public IEnumerable<string> EnumerateDirectories(string path, FilesFilter filter, SearchOption searchOption)
        {
            return EnumerateDirectoriesCore(path, filter, searchOption);
        }

        /// <summary>
        /// Copies a file to another
        /// </summary>
        /// <returns>True if the operation was successful</returns>
        public bool CopyFile(string sourceFullPath, string destinationFullPath)
        {
            if (!EnsurePath(Path.GetDirectoryName(destinationFullPath)))
                return false;

            return CopyFileCore(sourceFullPath, destinationFullPath);
        }

        public bool CopyFile(string sourceFullPath, string destinationFullPath, string newFileName)
        {
            // Here destinationFullPath is a folder; the new name is joined to it, and the plain
            // overload then ensures that folder and copies.
            var newFullPath = Path.Combine(destinationFullPath, newFileName);
            return CopyFile(sourceFullPath, newFullPath);
        }

        public bool CopyFile(string sourceFullPath, string destinationFullPath, out string newFileName)
        {
            // Unlike the overload taking newFileName, destinationFullPath is used as a folder when
            // the file name is added below, so that folder itself is ensured here.
            if (!EnsurePath(destinationFullPath))
            {
                newFileName = string.Empty;
                return false;
            }

            var sourceFileName = System.IO.Path.GetFileName(sourceFullPath);
            // FileUtils.GenerateUniqueFileName chooses the name within the destination folder, and
            // that name is handed back through newFileName so the caller can locate the copy.
            newFileName = FileUtils.GenerateUniqueFileName(destinationFullPath, sourceFileName);

            var newFullPath = Path.Combine(destinationFullPath, newFileName);
            return CopyFileCore(sourceFullPath, newFullPath);
        }

        public IEnumerable<string> CopyFiles(IEnumerable<string> sourceFullPaths, string destinationFullPath)
        {
            // Keeps each source file's own name. Select is lazy, so names are produced as the
            // second overload walks the sequence, which enumerates sourceFullPaths a second time.
            var sourceFileNames = sourceFullPaths.Select((fullpath) => Path.GetFileName(fullpath));

            return CopyFiles(sourceFullPaths, destinationFullPath, sourceFileNames);
        }

        public IEnumerable<string> CopyFiles(IEnumerable<string> sourceFullPaths, string destinationFullPath, IEnumerable<string> newFileNames)
        {
            // If the destination folder cannot be ensured, nothing is copied and the whole source
            // sequence is returned as failed.
            if (!EnsurePath(destinationFullPath))
                return sourceFullPaths;

            List<string> errors = new List<string>();

            using (var sourceEnumerator = sourceFullPaths.GetEnumerator())
            using (var newNameEnumerator = newFileNames.GetEnumerator())
            {
                // The two sequences are walked in step and the loop ends at the shorter one. With
                // three sources and two names, only the first two sources are tried, and the third
                // is neither copied nor listed in the result.
                while (sourceEnumerator.MoveNext() && newNameEnumerator.MoveNext())
                {
                    var newFilePath = Path.Combine(destinationFullPath, newNameEnumerator.Current);
                    var sourceFileFullPath = sourceEnumerator.Current;
                    // A copy that throws is listed as failed, so the batch goes on.
                    bool copied;
                    try
                    {
                        copied = CopyFileCore(sourceFileFullPath, newFilePath);
                    }
                    catch (IOException)
                    {
                        // Only IOException and its subclasses land here, for example a destination
                        // that already exists. Other exceptions, such as
                        // UnauthorizedAccessException, leave the method, and the failures gathered
                        // so far are not returned.
                        copied = false;
                    }
                    if (!copied)
                        errors.Add(sourceFileFullPath);
                }
            }

            // An empty list means every paired source was copied.
            return errors;
        }

        /// <summary>
        /// Saves and overwrites the array of bytes in a given file.
        /// </summary>
        public void CreateFile(string path, byte[] bytes)
        {
            // File.WriteAllBytes creates the file or replaces an existing one entirely; the folder
            // must already exist, since EnsurePath is not called here.
            CreateFileCore(path, bytes);
        }

        /// <summary>
        /// Renames a file
        /// </summary>
        /// <param name="fullPath">The path to the file to rename</param>
        /// <param name="newName">The new name to assign to the referenced file</param>
        public void RenameFile(string fullPath, string newName)
        {
            // newName is only a file name; the core method keeps the file in its current folder.
            RenameFileCore(fullPath, newName);
        }

        public void MoveFile(string fileFullPath, string newFileFullPath, bool overwriteIfExists)
        {
            MoveFileCore(fileFullPath, newFileFullPath, overwriteIfExists);
        }


        public void CopyFile(string sourceFilePath, string destinationFilePath, bool overwriteIfExists)
        {
            // Unlike the other CopyFile overloads, this one does not ensure the destination folder
            // and reports failure only by exception.
            CopyFileCore(sourceFilePath, destinationFilePath, overwriteIfExists);
        }

        /// <summary>
        /// Creates a directory if it doesn't already exists
        /// </summary>
        /// <returns>True if newly created.</returns>
        public bool CreateDirectory(string fullPath)
        {
            return CreateDirectoryCore(fullPath);
        }

        public void RenameDirectory(string fullPath, string newName)
        {
            RenameDirectoryCore(fullPath, newName);
        }

        public void MoveDirectory(string oldFullPath, string newFullPath, bool overwriteIfExists)
        {
            MoveDirectoryCore(oldFullPath, newFullPath, overwriteIfExists);
        }

        public void CopyDirectory(string sourceFullPath, string destFullPath, bool overwriteIfExists)
        {
            CopyDirectoryCore(sourceFullPath, destFullPath, overwriteIfExists);
        }

        public bool DeleteFile(string fullPath, bool moveToRecycleBin)
        {
            // A file that does not exist counts as deleted and yields true.
            return DeleteFileCore(fullPath, moveToRecycleBin);
        }

        /// <summary>
        /// Deletes a whole list of files
        /// </summary>
        /// <param name="fullPaths">The paths to the files we're going to delete</param>
        /// <param name="moveToRecycleBin">If true, the files will be moved to the recycle bin, otherwise they will be permanently deleted</param>
        /// <returns>An enumerable list of items which failed to delete, is empty if all files were deleted</returns>
        public IEnumerable<string> DeleteFiles(IEnumerable<string> fullPaths, bool moveToRecycleBin)
        {
            // Every path is tried regardless of earlier failures, and an already missing file is
            // not listed. Exceptions thrown by DeleteFileCore are not caught here and end the
            // loop.
            var failedItems = new List<string>();

            foreach (var file in fullPaths)
            {
                if (!DeleteFileCore(file, moveToRecycleBin))
                    failedItems.Add(file);
            }

            return failedItems;
        }

        /// <summary>
        /// Deletes a given directory including the whole directory tree
        /// </summary>
        /// <param name="onlyIfEmpty">If true will only delete the directory if it's empty. Throws an exception otherwise.</param>
        public bool DeleteDirectory(string fullPath, bool moveToRecycleBin, bool onlyIfEmpty = false)
        {
            // The handling of moveToRecycleBin and onlyIfEmpty is in DeleteDirectoryCore.
            return DeleteDirectoryCore(fullPath, moveToRecycleBin, onlyIfEmpty);
        }

        #endregion FILE

        #region Core imps - method to ease file system replacement 

        /// <summary>
        /// These existence checks are the hooks EnsurePath relies on, so overriding
        /// DirectoryExistsCore changes when copy destinations get created.
        /// </summary>
        protected virtual bool FileExistsCore(string fullPath)
        {
            return File.Exists(fullPath);
        }

        protected virtual bool DirectoryExistsCore(string fullPath)
        {
            return Directory.Exists(fullPath);
        }

        /// <summary>
        /// Get a new FileInfo object
        /// </summary>
        protected virtual IFileInfo GetFileInfoCore(string fullPath)
        {
            return new FileInfoWrap(fullPath);
        }

        /// <summary>
        /// Get a new DirectoryInfo object
        /// </summary>
        protected virtual IDirectoryInfo GetDirectoryInfoCore(string fullPath)
        {
            return new DirectoryInfoWrap(fullPath);
        }

        protected virtual FileIdentity GetFileIdentityCore(string fullPath, bool calcHash)
        {
            // Size and last write time come through the overridable GetFileInfoCore, while the MD5
            // hash is computed by FileUtils directly from the path. Without calcHash the hash
            // stays the empty string.
            var info = GetFileInfoCore(fullPath);
            long size = info.Length;
            DateTime lastModTime = info.LastWriteTime;
            string hash = string.Empty;
            if (calcHash)
                hash = FileUtils.GenerateMD5Hash(fullPath);
            return new FileIdentity(size, lastModTime, hash);
        }

        /*- Directory Operations -*/

        protected virtual string[] GetFilesCore(string path, string searchPattern, SearchOption searchOption)
        {
            // Directory.GetFiles reads the full list before returning, so a large tree is held in
            // memory at once.
            return Directory.GetFiles(path, searchPattern, searchOption);
        }

        /* file operations */

        protected virtual FileStream OpenFileStreamCore(string fullPath, FileMode mode)
        {
            return new System.IO.FileStream(fullPath, mode);
        }

        protected virtual FileStream OpenFileStreamCore(string fullPath, FileMode mode, FileAccess access)
        {
            return new System.IO.FileStream(fullPath, mode, access);
        }

        protected virtual FileStream OpenFileStreamCore(string fullPath, FileMode mode, FileAccess access, FileShare share)
        {
            return new System.IO.FileStream(fullPath, mode, access, share);
        }

        protected virtual FileStream OpenFileStreamCore(string fullPath, FileMode mode, FileAccess access, FileShare share, int bufferSize)
        {
            return new System.IO.FileStream(fullPath, mode, access, share, bufferSize);
        }

        protected virtual FileStream OpenFileStreamCore(string fullPath, FileMode mode, FileAccess access, FileShare share, int bufferSize, FileOptions options)
        {
            return new System.IO.FileStream(fullPath, mode, access, share, bufferSize, options);
        }

        protected virtual FileStream OpenFileStreamCore(string fullPath, FileMode mode, FileSystemRights rights, FileShare share, int bufferSize, FileOptions options)
        {
            return new FileStream(fullPath, mode, rights, share, bufferSize, options);
        }

        protected virtual FileStream OpenFileStreamCore(string fullPath, FileMode mode, FileSystemRights rights, FileShare share, int bufferSize, FileOptions options, FileSecurity fileSecurity)
        {
            return new System.IO.FileStream(fullPath, mode, rights, share, bufferSize, options, fileSecurity);
        }


        protected virtual IEnumerable<string> EnumerateDirectoriesCore(string path, SearchOption searchOption)
        {
            // The pattern * matches every subfolder. This listing is also the building block of
            // the filtered walk below, so overriding it changes both.
            return Directory.EnumerateDirectories(path, "*", searchOption);
        }

        /// <summary>
        /// Lists subfolders whose own name, the last segment given by DirectoryInfo.Name, the
        /// filter does not contain. For AllDirectories it walks breadth first with a queue instead
        /// of asking for a recursive listing, so an excluded folder's whole subtree is skipped. For
        /// example, with root R holding A and bin and bin excluded, A and A's subfolders are
        /// yielded but nothing under bin. As an iterator it reads nothing until the caller
        /// enumerates.
        /// </summary>
        private IEnumerable<string> EnumerateDirectoriesCore(string path, FilesFilter filter, SearchOption searchOption)
        {
            IEnumerable<string> allFolders;
            if (searchOption == SearchOption.AllDirectories)
            {
                //we need to iterate through all the sub directories and find also subdirectories of those allowed by the filter
                var allSubFolders = new Queue<string>();
                allSubFolders.Enqueue(path);
                while (allSubFolders.Count > 0)
                {
                    var folder = allSubFolders.Dequeue();
                    var subFolders = EnumerateDirectoriesCore(folder, SearchOption.TopDirectoryOnly).Where(dir => !filter.ContainsFolder(new DirectoryInfo(dir).Name));
                    foreach (var subFolder in subFolders)
                    {
                        //return this one as part of the result
                        yield return subFolder;
                        // A folder is queued after it is yielded, so its own subfolders are listed
                        // only after every folder of the current level has been returned.
                        allSubFolders.Enqueue(subFolder);
                    }
                }
            }
            else
            {
                allFolders = EnumerateDirectoriesCore(path, SearchOption.TopDirectoryOnly).Where(dir => !filter.ContainsFolder(new DirectoryInfo(dir).Name));
                foreach (var folder in allFolders)
                {
                    yield return folder;
                }
            }
        }

        protected virtual IEnumerable<string> EnumerateFilesCore(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.EnumerateFiles(path, searchPattern, searchOption);
        }

        /// <summary>
        /// A lazy counterpart of the filtered GetFiles, built on the virtual EnumerateFilesCore, so
        /// an override of that listing also feeds this filter.
        /// </summary>
        private IEnumerable<string> EnumerateFilesCore(string path, FilesFilter filter, bool isExcludeFilter, SearchOption searchOption)
        {
            foreach (var fullFilePath in EnumerateFilesCore(path, "*.*", searchOption))
            {
                var filename = Path.GetFileName(fullFilePath);
                var contains = filter.ContainsFile(filename);

                // A path is kept when the two flags differ. With isExcludeFilter true, a name the
                // filter contains gives true ^ true = false and is dropped, while an unknown name
                // gives true ^ false = true and is kept. With isExcludeFilter false the selection
                // is reversed.
                if (isExcludeFilter ^ contains)
                    yield return fullFilePath;
            }
        }

        protected virtual IEnumerable<IFileInfo> EnumerateFileInfosCore(string path, string searchPattern = "*", SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            // Reads straight from a DirectoryInfo rather than through GetFileInfoCore, wrapping
            // each result in FileInfoWrap. Since this is an iterator, a missing folder surfaces
            // only on the first enumeration.
            foreach (var fileInfo in new DirectoryInfo(path).EnumerateFiles(searchPattern, searchOption))
            {
                yield return new FileInfoWrap(fileInfo);
            }
        }

        protected virtual IEnumerable<IFileInfo> EnumerateFileInfosCore(string path, FilesFilter filter, bool isExcludeFilter, SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            // Uses the pattern * and tests the bare file name with the same XOR rule as
            // EnumerateFilesCore.
            foreach (var fileInfo in new DirectoryInfo(path).EnumerateFiles("*", searchOption))
            {
                if (isExcludeFilter ^ filter.ContainsFile(fileInfo.Name))
                    yield return new FileInfoWrap(fileInfo);
            }
        }

        protected virtual bool CopyFileCore(string sourceFullPath, string destinationFullPath)
        {
            // File.Copy without overwrite throws IOException when the destination exists, so this
            // overload returns true or throws. CopyFiles catches that exception to record a failed
            // copy.
            File.Copy(sourceFullPath, destinationFullPath);
            return true;
        }

        protected virtual void CreateFileCore(string path, byte[] bytes)
        {
            System.IO.File.WriteAllBytes(path, bytes);
        }

        protected virtual void MoveFileCore(string fileFullPath, string newFileFullPath, bool overwriteIfExists)
        {
            // With overwrite, the plain VB MoveFile replaces an existing target without UI.
            // Otherwise the UIOption overload is used, which can show shell error dialogs and,
            // with UICancelOption.ThrowException, throws if the user cancels.
            if (overwriteIfExists)
            {
                Microsoft.VisualBasic.FileIO.FileSystem.MoveFile(fileFullPath, newFileFullPath, overwriteIfExists);
            }
            else
            {
                Microsoft.VisualBasic.FileIO.FileSystem.MoveFile(fileFullPath, newFileFullPath, UIOption.OnlyErrorDialogs, UICancelOption.ThrowException);
            }
        }

        protected virtual void CopyFileCore(string sourceFilePath, string destinationFilePath, bool overwriteIfExists)
        {
            File.Copy(sourceFilePath, destinationFilePath, overwriteIfExists);
        }

        protected virtual void RenameFileCore(string fullPath, string newName)
        {
            // The new name is joined to the file's current folder, so the file is renamed in place
            // through a move.
            var fullDestPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(fullPath), newName);
            Microsoft.VisualBasic.FileIO.FileSystem.MoveFile(fullPath, fullDestPath, UIOption.OnlyErrorDialogs, UICancelOption.ThrowException);
        }

        protected virtual bool CreateDirectoryCore(string fullPath)
        {
            // The result of DirectoryUtils.CreateDirectory is also what EnsurePath returns when
            // the folder was missing.
            return DirectoryUtils.CreateDirectory(fullPath, false);
        }

        protected virtual void RenameDirectoryCore(string fullPath, string newName)
        {
            // DirectoryInfo.Parent is null for a root such as C:\, which has no containing folder
            // to rename within, so that case throws before Directory.Move runs.
            var dirInfo = new DirectoryInfo(fullPath);

            if (null == dirInfo.Parent)
                throw new InvalidOperationException("Cannot rename a root directory");

            //after moving, we are done
            Directory.Move(fullPath, System.IO.Path.Combine(dirInfo.Parent.FullName, newName));
        }

        /// <summary>
        /// 
        /// This method uses the <see cref="VisualBasic.FileIO.FileSystem.DeleteFile"/> to delete the path. 
        /// We are not using System.IO.File.Delete, because it is unable to move items to the recycle bin, 
        /// where VisualBasci.FileIO.FileSystem allows for this implementation.
        /// 
        /// If this becomes an issue, we can always always move this logic to the <see cref="sybelio.IO.DirectoryUtils"/> library DeleteFile.
        /// 
        /// </summary>
        protected virtual bool DeleteFileCore(string fullPath, bool moveToRecycleBin)
        {
            // A missing file counts as deleted. This check goes to System.IO directly, so an
            // override of FileExistsCore alone does not affect it.
            if (!System.IO.File.Exists(fullPath))
                return true;

            //if the moveToRecycle is not set, we can simply use the custom Delete File action
            if (moveToRecycleBin)
                return FileUtils.DeleteFile(fullPath, (path) => Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin, UICancelOption.ThrowException));

            // The recycle-bin branch passes FileUtils.DeleteFile a delegate that calls the VB
            // shell delete with SendToRecycleBin, while a permanent delete uses FileUtils' own
            // default deletion.
            return FileUtils.DeleteFile(fullPath);
        }

        protected virtual bool DeleteDirectoryCore(string fullPath, bool moveToRecycleBin, bool onlyIfEmpty)
        {

            // A missing directory counts as deleted and yields true.
            if (!System.IO.Directory.Exists(fullPath))
                return true;

            // In the recycle-bin branch the VB shell delete removes the directory tree.
            // onlyIfEmpty is read only in the permanent branch, where !onlyIfEmpty is passed to
            // DirectoryUtils.DeleteDirectory.
            if (moveToRecycleBin)
                return DirectoryUtils.DeleteDirectory(fullPath, (path) => Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(fullPath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin, UICancelOption.ThrowException));

            return DirectoryUtils.DeleteDirectory(fullPath, !onlyIfEmpty);
            
        }

        protected virtual void MoveDirectoryCore(string oldFullPath, string newFullPath, bool overwriteIfExists)
        {
            // This follows the same split as MoveFileCore. With overwrite, the VB MoveDirectory
            // overwrites same-named files in an existing target. Otherwise the UI overload may
            // show error dialogs and throws if the user cancels.
            if (overwriteIfExists)
            {
                Microsoft.VisualBasic.FileIO.FileSystem.MoveDirectory(oldFullPath, newFullPath, overwriteIfExists);
            }
            else
            {
                Microsoft.VisualBasic.FileIO.FileSystem.MoveDirectory(oldFullPath, newFullPath, UIOption.OnlyErrorDialogs, UICancelOption.ThrowException);
            }
        }

        protected virtual void CopyDirectoryCore(string sourceFullPath, string destFullPath, bool overwriteIfExists)
        {
            // This has the same overwrite and UI split as MoveDirectoryCore, but it copies the
            // tree and leaves the source in place.
            if (overwriteIfExists)
            {
                Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(sourceFullPath, destFullPath, overwriteIfExists);
            }
            else
            {
                Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(sourceFullPath, destFullPath, UIOption.OnlyErrorDialogs, UICancelOption.ThrowException);
            }
        }

        #endregion Core imps - method to ease file system replacement
        #region Protected

        /// <summary>
        /// Returns true at once when the folder exists. Otherwise the outcome is
        /// CreateDirectoryCore's result, and the copy methods go ahead only when it is true. Both
        /// steps are virtual, so a replacement file system controls them.
        /// </summary>
        protected bool EnsurePath(string fullPath)
        {
            if (DirectoryExistsCore(fullPath))
                return true;

            return CreateDirectoryCore(fullPath);
        }

        #endregion
    }
}
