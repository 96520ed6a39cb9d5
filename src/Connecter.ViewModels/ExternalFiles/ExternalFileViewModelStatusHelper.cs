/*
 * Works out the status of an external file from its recorded directory, its found-in directory and
 * what the file system reports. CalculateStatus runs a file check and a directory check
 * independently. It then packs both results with a flag that is set when the found-in directory
 * differs from the recorded one. For network paths the root is probed first, so an unreachable
 * share yields Unknown, Found or NotAccessible without a lookup of the file itself.
 */
namespace Connecter.ViewModels.ExternalFiles
{
    using System;
    using System.IO;

    using Connecter.IO;

    using sybelio.IO;

    internal static class ExternalFileViewModelStatusHelper
    {
        #region Internal static methods

        public static ExternalFileViewModelStatusData CalculateStatus(ExternalFileViewModel vm, IFileSystem fileSystem)
        {
            var fileStatus      = CalculateFileStatus(vm, fileSystem);
            var directoryStatus = CalculateDirectoryStatus(vm, fileSystem);

            // Uses case-sensitive ordinal comparison, so C:\Maps and c:\maps count as different;
            // an empty found-in path always gives false.
            var foundDirectoryDiffersFromDirectory = (string.IsNullOrEmpty(vm.FoundInDirectoryFullPath) == false)
                                                        && (string.Equals(vm.FoundInDirectoryFullPath, vm.DirectoryFullPath) == false);

            return new ExternalFileViewModelStatusData(
                fileStatus,
                directoryStatus,
                foundDirectoryDiffersFromDirectory);
        }

        #endregion // Internal static methods


        #region Private static methods

        /// <summary>
        /// Checks in this order: no directory, unreachable network root, file at FullPath, file in
        /// the found-in directory. The first check that applies decides the result.
        /// </summary>
        private static string CalculateFileStatus(ExternalFileViewModel vm, IFileSystem fileSystem)
        {
            if (vm.DirectoryFullPath.IsNullOrEmpty())
            {
                // With no recorded directory there is nothing to probe, so a found-in directory
                // alone yields Found without checking the disk.
                if (vm.FoundInDirectoryFullPath.IsNotNullOrEmpty())
                {
                    return ExternalFileStatus.Found;
                }

                return ExternalFileStatus.Unknown;
            }

            if (FileSystemNetworkPathService.IsNetworkPath(vm.FullPath))
            {
                var rootPath = Path.GetPathRoot(vm.FullPath);
                if (fileSystem.DirectoryExists(rootPath) == false)
                {
                    // As in the case without a directory, Found here rests only on the found-in
                    // path being set, not on the file existing there.
                    if (vm.FoundInDirectoryFullPath.IsNotNullOrEmpty())
                    {
                        return ExternalFileStatus.Found;
                    }

                    return ExternalFileStatus.Unknown;
                }
            }

            if (fileSystem.FileExists(vm.FullPath))
            {
                return ExternalFileStatus.OK;
            }

            // Reached only when the file is absent at FullPath; Found then requires the file to
            // exist under the found-in directory with the same FileName.
            if (vm.FoundInDirectoryFullPath.IsNotNullOrEmpty())
            {
                if (fileSystem.FileExists(Path.Combine(vm.FoundInDirectoryFullPath, vm.FileName)))
                {
                    return ExternalFileStatus.Found;
                }
            }

            return ExternalFileStatus.Missing;
        }

        /// <summary>
        /// Returns Stripped, NotAccessible, Missing or Present, checked in that order.
        /// </summary>
        private static string CalculateDirectoryStatus(ExternalFileViewModel vm, IFileSystem fileSystem)
        {
            if (vm.DirectoryFullPath.IsNullOrEmpty())
            {
                return ExternalFileDirectoryStatus.Stripped;
            }

            if (FileSystemNetworkPathService.IsNetworkPath(vm.DirectoryFullPath))
            {
                var rootPath = Path.GetPathRoot(vm.DirectoryFullPath);
                if (rootPath.IsNullOrEmpty())
                {
                    // Directory path might be a UNC one "\\share" so GetRootPath
                    // would return an empty string and DirectoryExists would fail.
                    rootPath = vm.DirectoryFullPath;
                }
                
                if (fileSystem.DirectoryExists(rootPath) == false)
                {
                    return ExternalFileDirectoryStatus.NotAccessible;
                }
            }

            if (fileSystem.DirectoryExists(vm.DirectoryFullPath) == false)
            {
                return ExternalFileDirectoryStatus.Missing;
            }

            return ExternalFileDirectoryStatus.Present;
        }

        #endregion // Private static methods
    }
}
