/*
 * Specializes the sybelio file system for Windows and is exported through MEF as one shared
 * IFileSystem instance. Most overrides call the base implementation and turn
 * UnauthorizedAccessException or IOException into a neutral result: null, an empty array or false.
 * Other exceptions propagate. Identity lookup retries these failures. File deletion can go to the
 * Recycle Bin through the Visual Basic file API, and case-only directory renames go through
 * kernel32 MoveFile.
 */
using sybelio;
using sybelio.IO;

using Microsoft.VisualBasic.FileIO;

using System;
using System.ComponentModel.Composition;
using System.Diagnostics.Contracts;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace Connecter.IO
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IFileSystem))]
    internal class FileSystemImplementation
        : sybelio.IO.FileSystem
    {
        /// <summary>
        /// SetLastError lets the Win32 error code be read through Marshal after MoveFile returns
        /// false.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        private static extern bool MoveFile(string lpExistingFileName, string lpNewFileName);

        /// <summary>
        /// Returns null when identity cannot be read. A PathTooLongException stops at once, other
        /// access or I/O failures are tried up to three times in total with 50 ms pauses, and
        /// anything else propagates.
        /// </summary>
        protected override FileIdentity GetFileIdentityCore(string fullPath, bool calcHash)
        {
            FileIdentity result = null;

            int retryCount = 0;
            bool done = false;
            // Example: three failures in a row raise retryCount to 1 (sleep), then 2 (sleep), then
            // 3 (no sleep). The loop then exits with result still null.
            while (!done && retryCount < 3)
            {
                try
                {
                    result = base.GetFileIdentityCore(fullPath, calcHash);
                    done = true;
                }
                catch (Exception ex)
                {
                    if (ex is System.UnauthorizedAccessException || ex is IOException)
                    {
                        // Check for file path too long exceptions
                        if (ex is PathTooLongException)
                        {
                            done = true;
                        }
                        // Sleep a bit and retry
                        else if (++retryCount < 3)
                        {
                            Thread.Sleep(50);
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
            }

            return result;
        }

        protected override void RenameFileCore(string fullPath, string newName)
        {
            // Combining the current directory with newName keeps the file where it is and changes
            // only its name.
            string directoryPath = Path.GetDirectoryName(fullPath);
            string newPath = Path.Combine(directoryPath, newName);

            File.Move(fullPath, newPath);
        }

        protected override void RenameDirectoryCore(string fullPath, string newName)
        {
            string directoryName = Path.GetFileName(fullPath);

            // A case-only rename is sent straight to the kernel32 MoveFile; a failure of that
            // call is raised as an exception.
            if (string.Equals(directoryName, newName, StringComparison.OrdinalIgnoreCase))
            {
                string directoryPath = Path.GetDirectoryName(fullPath);
                string newPath = Path.Combine(directoryPath, newName);

                // The comparison above ignores case, so this branch also handles a newName
                // identical to the current name.
                if (!MoveFile(fullPath, newPath))
                {
                    Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
                }
            }
            else
            {
                base.RenameDirectoryCore(fullPath, newName);
            }
        }

        /// <summary>
        /// An unreadable or missing directory yields an empty array instead of an exception, so
        /// callers cannot tell it from a directory with no matches.
        /// </summary>
        protected override string[] GetFilesCore(string path, string searchPattern, System.IO.SearchOption searchOption)
        {
            try
            {
                return base.GetFilesCore(path, searchPattern, searchOption);
            }
            catch (Exception ex)
            {
                if (ex is UnauthorizedAccessException || ex is IOException)
                {
                    return new string[0];
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns false on access or I/O failures; any other exception still propagates.
        /// </summary>
        protected override bool CopyFileCore(string sourceFullPath, string destinationFullPath)
        {
            try
            {
                return base.CopyFileCore(sourceFullPath, destinationFullPath);
            }
            catch (Exception ex)
            {
                if (ex is UnauthorizedAccessException || ex is IOException)
                {
                    return false;
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Uses the same mapping as the copy method: false on access or I/O errors.
        /// </summary>
        protected override bool CreateDirectoryCore(string fullPath)
        {
            try
            {
                return base.CreateDirectoryCore(fullPath);
            }
            catch (Exception ex)
            {
                if (ex is UnauthorizedAccessException || ex is IOException)
                {
                    return false;
                }
                else
                {
                    throw;
                }
            }
        }

        protected override bool DeleteFileCore(string fullPath, bool moveToRecycleBin)
        {
            bool result = false;

            try
            {
                if (moveToRecycleBin)
                {
                    // The recycle branch gives FileUtils a delegate that sends fullPath to the
                    // Recycle Bin and shows only error dialogs. If the user cancels, the Visual
                    // Basic API raises OperationCanceledException, which the catch below does not
                    // handle.
                    result = FileUtils.DeleteFile(fullPath,
                        path => Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(fullPath,
                            UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin, UICancelOption.ThrowException));
                }
                else
                {
                    result = FileUtils.DeleteFile(fullPath);
                }
            }
            catch (Exception ex)
            {
                if (ex is UnauthorizedAccessException || ex is IOException)
                {
                    result = false;
                }
                else
                {
                    throw;
                }
            }

            return result;
        }

        /// <summary>
        /// Access and I/O failures from the base delete become false.
        /// </summary>
        protected override bool DeleteDirectoryCore(string fullPath, bool moveToRecycleBin, bool onlyIfEmpty)
        {
            try
            {
                return base.DeleteDirectoryCore(fullPath, moveToRecycleBin, onlyIfEmpty);
            }
            catch (Exception ex)
            {
                if (ex is UnauthorizedAccessException || ex is IOException)
                {
                    return false;
                }
                else
                {
                    throw;
                }
            }
        }
    }
}
