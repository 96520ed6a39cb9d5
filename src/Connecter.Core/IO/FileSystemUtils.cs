namespace Connecter.IO {
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Linq;
    using sybelio.IO;

    public static class FileSystemUtils {


        /// <summary>
        /// Checks whether current user has write access to the given directory
        /// </summary>
        public static bool HasWritePermissionOnDirectory(this IFileSystem fileSystem, string directoryFullPath) {
            // A missing directory raises an exception instead of returning false, so callers must
            // check existence or catch the exception.
            if (!fileSystem.DirectoryExists(directoryFullPath)) {
                throw new DirectoryNotFoundException(string.Format("Reading write persmission on direcotry {0} failed. Directory is missing",
                                                                   directoryFullPath));
            }

            try {
                // If file is deleted before calling Dispose (e.g. because DeleteOnClose option is used) then exception is thrown
                // We do not decorate FileStream to allow Dispose which does not affect the bool result which is returned on success
                // and thrown exceptiomn's message on error.
                string tempFileName = GuidGenerator.NewStringGuid();
                // A GUID name keeps the probe file from matching an existing file, so OpenOrCreate
                // creates a new one.
                string tempFilePath = Path.Combine(directoryFullPath, tempFileName);
                using (FileStream tempFile = fileSystem.OpenFileStream(tempFilePath,
                                                                       FileMode.OpenOrCreate,
                                                                       FileAccess.ReadWrite,
                                                                       FileShare.None,
                                                                       bufferSize: 8,
                                                                       options: FileOptions.DeleteOnClose)) {
                    // Writing one byte proves write access, not only the right to create the file.
                    tempFile.WriteByte(0);
                }

                // File is deleted on close.
                return true;
            }
            catch (Exception) {
            }

            // Any failure to create, write or close the probe file counts as no write permission.
            return false;
        }

        public static bool HasWritePermissionOnAllDirectories(this IFileSystem fileSystem, IEnumerable<string> directoryFullPaths) {
            // All stops at the first directory without access and returns true for an empty
            // sequence. A missing directory throws.
            return directoryFullPaths.All(p => HasWritePermissionOnDirectory(fileSystem, p));
        }

        /// <summary>
        /// Checks whther current user has write access to the given directory
        /// </summary>
        public static bool HasWritePermissionOnDirectory(this IFileSystem fileSystem, DirectoryPath directoryPath) {
            return HasWritePermissionOnDirectory(fileSystem, directoryPath.FullPath);
        }

        public static bool HasWritePermissionOnAllDirectories(this IFileSystem fileSystem, IEnumerable<DirectoryPath> directoryPaths) {
            return directoryPaths.All(p => HasWritePermissionOnDirectory(fileSystem, p));
        }

        /// <summary>
        /// Looks for the first ancestor directory which exists and checks whether current user has write access to it
        /// </summary>
        /// <param name="directoryPath">Directory path being examined including all its ancestors</param>
        /// <returns>True if all directories in given path can be created for current user</returns>
        public static bool HasWritePermissionOnAllDirectoriesInPath(this IFileSystem fileSystem, DirectoryPath directoryPath) {
            DirectoryPath currentPath = directoryPath;
            // The walk climbs until an existing ancestor is found. For example, with a\b\c where
            // only a exists, only a is probed.
            while (currentPath != null) {
                if (fileSystem.DirectoryExists(currentPath)) {
                    return HasWritePermissionOnDirectory(fileSystem, currentPath);
                }

                currentPath = currentPath.Parent;
            }
            // Reached when no ancestor exists, such as a path on a missing drive.
            return false;
        }

        public static bool HasWritePermissionOnAllDirectoriesInPaths(this IFileSystem fileSystem, IEnumerable<DirectoryPath> directoryPaths) {
            // Returns true for an empty sequence.
            return directoryPaths.All(p => HasWritePermissionOnAllDirectoriesInPath(fileSystem, p));
        }

        public static void DeleteDirectoryContent(string directoryFullPath) {
            // Both lists are taken before anything is deleted. Directories are removed recursively
            // first, then the files. Any failure throws and leaves the rest in place.
            string[] childDirs  = Directory.GetDirectories(directoryFullPath);
            string[] childFiles = Directory.GetFiles(directoryFullPath);

            foreach (string childDir in childDirs) {
                Directory.Delete(childDir, recursive: true);
            }

            foreach (string childFile in childFiles) {
                File.Delete(childFile);
            }
        }
    }
}
