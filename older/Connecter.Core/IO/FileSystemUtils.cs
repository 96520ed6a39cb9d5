/*
 * Checks whether a directory accepts new files by creating a throwaway file in it, and empties a
 * directory while keeping the directory itself. The write check throws only when the directory is
 * missing. Any other failure during the check is logged at debug level and reported as false.
 */
using System;
using System.IO;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.IO
{
    public static class FileSystemUtils
    {
        public static bool HasWritePermissionOnDirectory(IFileSystem fileSystem, string directoryFullPath)
        {
            // This check sits outside the try block, so a missing directory reaches the caller as
            // DirectoryNotFoundException rather than as false.
            if (!Directory.Exists(directoryFullPath))
            {
                throw new DirectoryNotFoundException(string.Format(
                    "Reading write persmission on direcotry {0} failed. Directory is missing", directoryFullPath));
            }
            try
            {
                var hasWritePermission = false;
                string uniqueFileName = GuidGenerator.NewStringGuid(false);
                string filePath = Path.Combine(directoryFullPath, uniqueFileName);

                // The file name comes from GuidGenerator, so the probe does not collide with
                // existing files. DeleteOnClose removes the file when the stream is disposed, and
                // FileShare.None keeps others out while it is open. The 8 is the buffer size.
                using (FileStream stream = fileSystem.OpenFileStream(
                    filePath,
                    FileMode.OpenOrCreate,
                    FileAccess.ReadWrite,
                    FileShare.None,
                    8,
                    FileOptions.DeleteOnClose))
                {
                    // Writing a byte tests actual write access, not just the ability to create the
                    // file.
                    stream.WriteByte(0);
                }
                hasWritePermission = true;

                return hasWritePermission;
            }
            catch (System.Exception ex)
            {
                Log.Debug(ex, "Creating file in directory {0} failed", directoryFullPath);
            }
            return false;
        }

        public static void DeleteDirectoryContent(string directoryFullPath)
        {
            // Both listings are taken before anything is deleted. Subdirectories are removed
            // recursively, then the files. The first exception propagates, and the remaining
            // entries stay in place.
            string[] directories = Directory.GetDirectories(directoryFullPath);
            string[] files = Directory.GetFiles(directoryFullPath);

            foreach (string directory in directories)
            {
                Directory.Delete(directory, recursive: true);
            }
            foreach (string file in files)
            {
                File.Delete(file);
            }
        }
    }
}
