/*
 * Works out the display status of an external file reference by probing the file system. It
 * produces three values: a file status, a directory status, and whether the file was found in a
 * different directory. For network paths, an unreachable root share stops further probing, so a
 * disconnected share gives Found/Unknown or NotAccessible instead of Missing.
 */
using System.IO;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.ViewModels.ManageExternalFiles
{
    internal static class ExternalFileViewModelStatusCalculator
    {
        public static ExternalFileViewModelStatusData CalculateStatus(ExternalFileViewModel vm, IFileSystem fileSystem)
        {
            var fileStatus = CalculateFileStatus(vm, fileSystem);
            var directoryStatus = CalculateDirectoryStatus(vm, fileSystem);
            // The flag is true only when a found-in directory is recorded and it compares unequal
            // to the recorded directory.
            bool found = vm.FoundInDirectoryFullPath.IsNotNullOrEmpty() && vm.FoundInDirectoryFullPath != vm.DirectoryFullPath;
            return new ExternalFileViewModelStatusData(fileStatus, directoryStatus, found);
        }

        private static ExternalFileStatus CalculateFileStatus(ExternalFileViewModel vm, IFileSystem fileSystem)
        {
            var status = ExternalFileStatus.Unknown;
            
            // With no recorded directory, the file is not probed. The status depends only on
            // whether a found-in location is known.
            if (vm.DirectoryFullPath.IsNullOrEmpty())
            {
                return vm.FoundInDirectoryFullPath.IsNotNullOrEmpty() ?
                    ExternalFileStatus.Found : ExternalFileStatus.Unknown;
            }

            // The share root is checked before the file. If it is unreachable, a failed file probe
            // would wrongly report Missing, so the result falls back to Found/Unknown.
            if (FileSystemNetworkPathService.IsNetworkPath(vm.Path))
            {
                var root = Path.GetPathRoot(vm.Path);
                if (!fileSystem.DirectoryExists(root))
                {
                    return vm.FoundInDirectoryFullPath.IsNotNullOrEmpty() ?
                        ExternalFileStatus.Found : ExternalFileStatus.Unknown;
                }
            }

            if (fileSystem.FileExists(vm.Path))
            {
                status = ExternalFileStatus.OK;
            }
            else
            {
                // When the file is absent at its recorded path, the result is Found only if a file
                // with the same name exists in the found-in directory. For example, a missing
                // c:\a\x.png with found-in d:\b holding x.png gives Found. Otherwise the result is
                // Missing.
                status = vm.FoundInDirectoryFullPath.IsNotNullOrEmpty() &&
                    fileSystem.FileExists(vm.FoundInDirectoryFullPath.GetFilePath(vm.FileName)) ?
                    ExternalFileStatus.Found : ExternalFileStatus.Missing;
            }

            return status;
        }

        private static ExternalFileDirectoryStatus CalculateDirectoryStatus(ExternalFileViewModel vm, IFileSystem fileSystem)
        {
            var status = ExternalFileDirectoryStatus.Unknown;
            if (vm.DirectoryFullPath.IsNullOrEmpty())
            {
                // An empty directory path means the path was stripped from the reference.
                status = ExternalFileDirectoryStatus.Stripped;
            }
            else
            {
                if (vm.DirectoryFullPath.IsNetworkPath)
                {
                    string root = Path.GetPathRoot(vm.DirectoryFullPath.FullPath);
                    // GetPathRoot can yield an empty root, and in that case the whole directory
                    // path is probed instead.
                    if (root.IsNullOrEmpty())
                    {
                        root = vm.DirectoryFullPath.FullPath;
                    }
                    if (!fileSystem.DirectoryExists(root))
                    {
                        // Returns early, so an unreachable share is reported as NotAccessible and
                        // never as Missing.
                        status = ExternalFileDirectoryStatus.NotAccessible;
                        return status;
                    }
                }

                status = fileSystem.DirectoryExists(vm.DirectoryFullPath) ?
                    ExternalFileDirectoryStatus.Present : ExternalFileDirectoryStatus.Missing;
            }
            return status;
        }
    }
}
