/*
 * Removes plugin installations using the file and folder lists captured earlier by the directory
 * reader, and reports one result per installation or a canceled result. Each installation's root
 * folder is checked for existence once, and that snapshot decides the path taken: nothing to do,
 * direct deletion when every existing root is writable, or handing the existing roots to the
 * external uninstall tool. Direct deletion removes all files first, then empty subfolders deepest
 * first, and the root folder last.
 */
using Connecter.IO;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Connecter.Components.Integration
{
    internal class PluginInstallationRemover
    {
        private readonly IFileSystem mFileSystem;

        public PluginInstallationRemover(IFileSystem fileSystem)
        {
            mFileSystem = fileSystem;
        }

        /// <summary>
        /// Removes the existing installations contained within the plugin root folder and all their subfolders.
        /// Installations which plugin root folder does not exist will be simply skipped.
        /// </summary>
        /// <param name="installations">Plugin installations to remove.</param>
        /// <returns>
        /// The removal result with a result for each installation, or a canceled result when the
        /// external uninstall tool did not succeed.
        /// </returns>
        public PluginInstallationRemoveResult RemoveInstallations(IEnumerable<PluginInstallationInfo> installations)
        {
            PluginInstallationRemoveResult result = null;

            // Existence is checked once here so later steps all use the same snapshot. The array
            // is materialized so the checks do not repeat on each enumeration.
            var installDataList = installations
                .Select(i => new InstallData(i, mFileSystem.DirectoryExists(i.PluginRootFolderFullPath)))
                .ToArray();

            // An empty input also takes this branch, because All is true for no elements, and
            // yields a successful result with no entries.
            if (installDataList.All(i => !i.DirectoryExists))
            {
                var removeResults = installations.Select(r => PluginInstallResult.Successful(r)).ToArray();
                result = PluginInstallationRemoveResult.Successful(removeResults);
            }
            else if (HasWritePermissionsOnAllExistingDirectories(installDataList))
            {
                result = RemoveByDeletingFiles(installDataList);
            }
            else
            {
                result = RemoveWithExternalTool(installDataList);
            }

            return result;
        }

        /// <summary>
        /// Only folders that exist are checked. A missing root has nothing to delete, so it cannot
        /// block direct deletion.
        /// </summary>
        private bool HasWritePermissionsOnAllExistingDirectories(InstallData[] installDataList)
        {
            return mFileSystem.HasWritePermissionOnAllDirectories(
                installDataList
                .Where(i => i.DirectoryExists)
                .Select(i => i.InstallationInfo.PluginRootFolderFullPath));
        }

        /// <summary>
        /// Installations are handled independently. An exception in one is recorded as a failure
        /// with no installation info, and the loop continues with the next installation.
        /// </summary>
        private PluginInstallationRemoveResult RemoveByDeletingFiles(IEnumerable<InstallData> installDataList)
        {
            var results = new List<PluginInstallResult>();

            foreach (var installData in installDataList)
            {
                try
                {
                    var success = false;
                    if (installData.DirectoryExists)
                    {
                        success = TryDeleteInstallion(installData.InstallationInfo);
                    }
                    else
                    {
                        // A root folder that is already gone counts as removed.
                        success = true;
                    }

                    if (success)
                    {
                        results.Add(PluginInstallResult.Successful(installData.InstallationInfo));
                    }
                    else
                    {
                        results.Add(PluginInstallResult.Failed(PluginInstallStatus.CannotAccessFiles, installData.InstallationInfo));
                    }
                }
                catch (Exception ex)
                {
                    results.Add(PluginInstallResult.Failed(ex, null));
                }
            }

            return PluginInstallationRemoveResult.Successful(results);
        }

        /// <summary>
        /// Returns false without touching any folder when the files could not all be locked. Folder
        /// cleanup does not affect the returned value.
        /// </summary>
        private bool TryDeleteInstallion(PluginInstallationInfo installation)
        {
            bool filesDeleted = TryDeleteInstalledFiles(installation);

            if (filesDeleted)
            {
                //Delete folders afters files are deleted. In this way, possible deletion errors
                //due to plugin not being able to unlock the directories containing loaded assemblies are avoided.
                TryDeleteInstalledFoldes(installation);
            }

            return filesDeleted;
        }

        private bool TryDeleteInstalledFiles(PluginInstallationInfo installation)
        {
            var installedFiles = installation.InstalledFileSystemItems
                .Where(i => i.Type == FileSystemItemType.File)
                .ToArray();

            // Locks are checked for every file before any is deleted, so a single locked file
            // leaves the whole installation untouched.
            var filesDeleted = mFileSystem.CanAcquireLockOnAllFiles(
                installedFiles.Select(f => f.FullPath));

            if (filesDeleted)
            {
                foreach (var installedFile in installedFiles)
                {
                    // Files recorded when the installation was read may have disappeared since
                    // then, so missing ones are skipped.
                    if (mFileSystem.FileExists(installedFile.FullPath))
                    {
                        mFileSystem.DeleteFile(installedFile.FullPath, false);
                    }
                }
            }

            return filesDeleted;
        }

        private void TryDeleteInstalledFoldes(PluginInstallationInfo installation)
        {
            // Sorting by descending path length puts children before their parents. For example,
            // root\a\b is tried before root\a, so root\a can be empty by the time its turn comes.
            // Folders that still hold unrecorded files are left in place.
            var installedFolders = installation.InstalledFileSystemItems
                .Where(i => i.Type == FileSystemItemType.Folder && !i.IsRootFolder)
                .OrderByDescending(i => i.FullPath.Length)
                .ToArray();

            foreach (var folder in installedFolders)
            {
                mFileSystem.DeleteDirectoryIfEmpty(folder.FullPath);
            }

            //Delete the top installation folder last.
            foreach (var folder in installation.InstalledFileSystemItems.Where(i => i.IsRootFolder))
            {
                mFileSystem.DeleteDirectoryIfEmpty(folder.FullPath);
            }
        }

        private PluginInstallationRemoveResult RemoveWithExternalTool(IEnumerable<InstallData> installDataList)
        {
            // Only the root folders of existing installations go to the tool, which handles their
            // contents as a whole.
            var filesToDelete = installDataList
                .Where(i => i.DirectoryExists)
                .Select(i => i.InstallationInfo.PluginRootFolderFullPath)
                .ToArray();

            var installerResult = PluginInstallerTool.Uninstall(filesToDelete);

            // On success, every installation is reported as removed, including those whose folder
            // was already missing. Any other tool result becomes a canceled result with no
            // per-installation entries.
            if (installerResult == PluginInstallerToolResult.Successful)
            {
                var removeResults = installDataList.Select(r => PluginInstallResult.Successful(r.InstallationInfo)).ToArray();
                return PluginInstallationRemoveResult.Successful(removeResults);
            }
            else
            { 
                return PluginInstallationRemoveResult.Canceled();
            }
        }

        /// <summary>
        /// Pairs an installation with the existence check made when removal started.
        /// </summary>
        private class InstallData
        {
            public PluginInstallationInfo InstallationInfo { get; private set; }

            public bool DirectoryExists { get; private set; }

            public InstallData(PluginInstallationInfo installationInfo, bool directoryExists)
            {
                InstallationInfo = installationInfo;
                DirectoryExists = directoryExists;
            }
        }
    }
}
