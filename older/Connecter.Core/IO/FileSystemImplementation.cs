/*
 * Wraps the base file system so that access-denied and I/O errors are logged and turned into null,
 * empty or false results instead of exceptions. Every other exception type is rethrown unchanged.
 * Reading a file identity is retried up to three times, with a 50 ms pause between tries. Deleting
 * can go through the Visual Basic file API to send the file to the recycle bin.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using Microsoft.VisualBasic.FileIO;
using sybelio.IO;
using SearchOption = System.IO.SearchOption;

namespace Connecter.IO
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IFileSystem))]
    internal class FileSystemImplementation : sybelio.IO.FileSystem
    {
        protected override FileIdentity GetFileIdentityCore(string fullPath, bool calcHash)
        {
            // Counts failed attempts. The loop stops once this reaches 3.
            int attemptsLeft = 0;
            bool success = false;
            FileIdentity identity = null;
            do
            {
                try
                {
                    identity = base.GetFileIdentityCore(fullPath, calcHash);
                    success = true;
                }
                catch (Exception ex)
                {
                    if (ex is UnauthorizedAccessException || ex is IOException)
                    {
                        // PathTooLongException derives from IOException, so it has to be tested
                        // inside this branch. Retrying cannot fix it, so the loop ends at once and
                        // identity stays null.
                        if (ex is PathTooLongException)
                            success = true;
                        else
                        {
                            sybelio.Diagnostics.Log.Warn(ex, "error occured while trying get the file identity of: " + fullPath);
                            attemptsLeft += 1;
                            // The thread sleeps only between tries. For fail, fail, fail it sleeps
                            // after the first and second failures, then exits after the third
                            // without waiting and returns null.
                            if (attemptsLeft < 3)
                                Thread.Sleep(50);
                        }
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            while (success == false && attemptsLeft < 3);
            // Null when the path was too long or all three attempts failed.
            return identity;
        }

        protected override string[] GetFilesCore(string path, string searchPattern, SearchOption searchOption)
        {
            try
            {
                return base.GetFilesCore(path, searchPattern, searchOption);
            }
            catch (Exception ex)
            {
                if (ex is UnauthorizedAccessException || ex is IOException)
                {
                    sybelio.Diagnostics.Log.Error(ex, "error occured while trying to get all files from: " + path);
                    // Callers cannot tell an unreadable folder from a folder with no matching
                    // files, since both give an empty array.
                    return new string[0];
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// An access or I/O failure is logged and reported as false. Other exceptions propagate.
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
                    sybelio.Diagnostics.Log.Error(ex, "error occured while trying to write the file to disk, source: " + sourceFullPath + ", destination: " + destinationFullPath);
                    return false;
                }
                else
                {
                    throw;
                }
            }
        }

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
                    sybelio.Diagnostics.Log.Error(ex, "error occured while trying to create directory: " + fullPath);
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
            bool success = false;
            try
            {
                // The Visual Basic call shows only error dialogs and throws if the user cancels.
                // OperationCanceledException is neither an access nor an I/O exception, so the
                // catch below rethrows it.
                if (moveToRecycleBin)
                    success = FileUtils.DeleteFile(fullPath, (path) => Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(fullPath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin, UICancelOption.ThrowException));
                else
                    success = FileUtils.DeleteFile(fullPath);
                // A delete that FileUtils reports as false, with no exception, is logged as a
                // warning and returned as false.
                if (!success)
                {
                    sybelio.Diagnostics.Log.Warn("file could not be deleted, maybe is in use: " + fullPath);
                }
            }
            catch (Exception ex)
            {
                if (ex is UnauthorizedAccessException || ex is IOException)
                {
                    sybelio.Diagnostics.Log.Error(ex, "error occured while trying to delete file: " + fullPath);
                    return false;
                }
                else
                {
                    throw;
                }
            }
            return success;
        }

        protected override bool DeleteDirectoryCore(string fullPath, bool moveToRecycleBin, bool onlyIfEmpty)
        {
            try
            {
                // Same pattern as above: a logged access or I/O failure becomes false.
                return base.DeleteDirectoryCore(fullPath, moveToRecycleBin, onlyIfEmpty);
            }
            catch (Exception ex)
            {
                if (ex is UnauthorizedAccessException || ex is IOException)
                {
                    sybelio.Diagnostics.Log.Error(ex, "error occured while trying to delete directory: " + fullPath);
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
