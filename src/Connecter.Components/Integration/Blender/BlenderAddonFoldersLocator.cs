/*
 * Finds Blender add-on folders on disk. Locate builds the path <Program Files>\Blender
 * Foundation\Blender, lists that folder's immediate subfolders, and keeps the scripts\addons
 * folder of each subfolder where that folder exists. All disk access goes through the injected
 * IFileSystem, and the base folders come from Environment special folders. The path helpers share
 * the two folder-name constants, so the installation path and the roaming path differ only in
 * their base folder.
 */
using Connecter.IO;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Connecter.Components.Integration.Blender
{
    internal class BlenderAddonFoldersLocator : IApplicationPluginsFoldersLocator
    {
        public BlenderAddonFoldersLocator(IFileSystem fileSystem)
        {
            mFileSystem = fileSystem;
        }

        public IEnumerable<DirectoryPath> Locate()
        {
            IEnumerable<DirectoryPath> result = Enumerable.Empty<DirectoryPath>();
            DirectoryPath installationFolder = GetBlenderInstallationsFolderPath();
            result = FindAddonFoldersIn(installationFolder);

            return result;
        }

        private IEnumerable<DirectoryPath> FindAddonsFolderFromromRoamingFolder(IEnumerable<VersionInfo> installedVersions)
        {
            IEnumerable<DirectoryPath> result;
            DirectoryPath blenderFolder = GetBlenderFolderPathInRoamingFolder();
            EnsureAddonFolders(blenderFolder, installedVersions);
            result = FindAddonFoldersIn(blenderFolder);

            return result;
        }

        private IEnumerable<VersionInfo> GetBlenderInstalledVersions(DirectoryPath installationFolder)
        {
            var result = new List<VersionInfo>();
            foreach (var folder in mFileSystem.EnumerateDirectoryPaths(installationFolder, SearchOption.TopDirectoryOnly))
            {
                VersionInfo version = null;
                // Subfolders whose names do not parse as a VersionInfo are skipped, so unrelated
                // folders beside the version folders add nothing to the list.
                if (VersionInfo.TryCreateFromString(folder.Name.Value, out version))
                {
                    result.Add(version);
                }
            }

            return result;
        }

        private void EnsureAddonFolders(DirectoryPath blenderFolder, IEnumerable<VersionInfo> version)
        {
            mFileSystem.CreateDirectoryIfNotExists(blenderFolder);
            foreach (var blenderVersion in version)
            {
                // The folder name uses only Major and Minor, so version 2.93.1 maps to a folder
                // named "2.93", and two installs that differ only in build number share one
                // folder.
                string folderVersion = string.Format("{0}.{1}", blenderVersion.Major, blenderVersion.Minor);
                DirectoryPath versionFolder = blenderFolder.GetChildDirectoryPath(folderVersion);
                DirectoryPath addonsFolder = GetAddonsFolderPath(versionFolder);
                mFileSystem.CreateDirectoryIfNotExists(addonsFolder);
            }
        }

        /// <summary>
        /// Each top-level subfolder is treated as a version folder, with no recursion; a subfolder
        /// without scripts\addons is dropped. For example, with subfolders "2.93" and "3.6" where
        /// only 3.6 has scripts\addons, the result has one entry, and with no subfolders it is
        /// empty.
        /// </summary>
        private IEnumerable<DirectoryPath> FindAddonFoldersIn(DirectoryPath blenderFolder)
        {
            var result = new List<DirectoryPath>();
            foreach (var blenderVersionFolder in mFileSystem.EnumerateDirectoryPaths(blenderFolder, SearchOption.TopDirectoryOnly))
            {
                DirectoryPath addonFolder = GetAddonsFolderPath(blenderVersionFolder);
                if (mFileSystem.DirectoryExists(addonFolder))
                {
                    result.Add(addonFolder);
                }
            }
            return result;
        }

        private DirectoryPath GetBlenderInstallationsFolderPath()
        {
            // In a 32-bit process on 64-bit Windows, SpecialFolder.ProgramFiles resolves to the
            // x86 Program Files folder.
            var programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
                .ToDirectoryPath();
            return programFilesPath.GetChildDirectoryPath(BlenderFoundationFolderName, BlenderFolderName);
        }

        private DirectoryPath GetBlenderFolderPathInRoamingFolder()
        {
            var roamingPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                            .ToDirectoryPath();
            return roamingPath.GetChildDirectoryPath(BlenderFoundationFolderName, BlenderFolderName);
        }

        /// <summary>
        /// For example, ...\Blender\3.6 becomes ...\Blender\3.6\scripts\addons.
        /// </summary>
        private DirectoryPath GetAddonsFolderPath(DirectoryPath blenderVersionFolderPath)
        {
            return blenderVersionFolderPath.GetChildDirectoryPath("scripts", "addons");
        }

        private const string BlenderFolderName = "Blender";
        private const string BlenderFoundationFolderName = "Blender Foundation";
        private readonly IFileSystem mFileSystem;
    }
}
