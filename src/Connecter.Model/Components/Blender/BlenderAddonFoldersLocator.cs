/*
 * Finds Blender add-on folders on disk. Locate builds the path Blender Foundation\Blender under
 * the Program Files special folder, lists its immediate subfolders, and returns the scripts\addons
 * folder beneath each one when that folder exists. The roaming path under ApplicationData has the
 * same layout. FindAddonsFolderFromromRoamingFolder first creates a scripts\addons folder there
 * for each given version and then scans it the same way. GetBlenderInstalledVersions builds that
 * version list from subfolder names that parse as VersionInfo. All disk access goes through the
 * injected IFileSystem.
 */
using Connecter.IO;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Connecter.Model.Components.Blender
{
    internal class BlenderAddonFoldersLocator
    {
        private const string BlenderFolderName = "Blender";
        private const string BlenderFoundationFolderName = "Blender Foundation";

        private readonly IFileSystem mFileSystem;

        public BlenderAddonFoldersLocator(IFileSystem fileSystem)
        {
            mFileSystem = fileSystem;
        }

        public IEnumerable<DirectoryPath> Locate()
        {
            IEnumerable<DirectoryPath> foundAddonFolders = Enumerable.Empty<DirectoryPath>();

            DirectoryPath blenderInstallationsFolderPath = GetBlenderInstallationsFolderPath();            

            // Subfolders without a scripts\addons child are dropped, so the result can be empty
            // even when Blender folders exist.
            foundAddonFolders = FindAddonFoldersIn(blenderInstallationsFolderPath);

            return foundAddonFolders;
        }

        private IEnumerable<DirectoryPath> FindAddonsFolderFromromRoamingFolder(IEnumerable<VersionInfo> installedVersions)
        {
            IEnumerable<DirectoryPath> foundAddonFolders;

            DirectoryPath blenderFolderPathInRoamingFolder = GetBlenderFolderPathInRoamingFolder();

            // The folders are created before the scan so that FindAddonFoldersIn returns them,
            // since it keeps only addons folders that already exist.
            EnsureAddonFolders(blenderFolderPathInRoamingFolder, installedVersions);

            foundAddonFolders = FindAddonFoldersIn(blenderFolderPathInRoamingFolder);

            return foundAddonFolders;
        }
        
        private IEnumerable<VersionInfo> GetBlenderInstalledVersions(DirectoryPath installationFolder)
        { 
            var versions = new List<VersionInfo>();

            VersionInfo version;
            foreach(var dirPath in mFileSystem.EnumerateDirectoryPaths(installationFolder, SearchOption.TopDirectoryOnly))
            {
                version = null;
                // Subfolders whose name TryCreateFromString rejects are skipped instead of failing
                // the whole list.
                if(VersionInfo.TryCreateFromString(dirPath.Name.Value, out version))
                {
                    versions.Add(version);
                }
            }

            return versions;
        }

        private void EnsureAddonFolders(DirectoryPath blenderFolder, IEnumerable<VersionInfo> version)
        {
            mFileSystem.CreateDirectoryIfNotExists(blenderFolder);

            DirectoryPath localversionFolder;
            DirectoryPath addonsFolder;
            string folderName;

            foreach(var v in version)
            {
                // Only Major and Minor form the folder name, so version 2.79 with any third part
                // maps to 2.79\scripts\addons. Two versions with the same Major and Minor both
                // target that one folder.
                folderName = String.Format("{0}.{1}", v.Major, v.Minor);
                localversionFolder = blenderFolder.GetChildDirectoryPath(folderName);
                addonsFolder = GetAddonsFolderPath(localversionFolder);

                mFileSystem.CreateDirectoryIfNotExists(addonsFolder);
            }
        }

        private IEnumerable<DirectoryPath> FindAddonFoldersIn(DirectoryPath blenderFolder)
        {
            var addonsFolders = new List<DirectoryPath>();

            IEnumerable<DirectoryPath> localVersions = mFileSystem.EnumerateDirectoryPaths(blenderFolder, SearchOption.TopDirectoryOnly);

            DirectoryPath addonsFolder;

            foreach (var localFolder in localVersions)
            {
                addonsFolder = GetAddonsFolderPath(localFolder);
                if(mFileSystem.DirectoryExists(addonsFolder))
                {
                    addonsFolders.Add(addonsFolder);
                }
            }

            return addonsFolders;
        }

        private DirectoryPath GetBlenderInstallationsFolderPath()
        {
            // ProgramFiles depends on process bitness: a 32-bit process on 64-bit Windows gets the
            // x86 Program Files folder, so it does not see 64-bit installs.
            DirectoryPath programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).ToDirectoryPath();
            return programFilesPath.GetChildDirectoryPath(BlenderFoundationFolderName, BlenderFolderName);
        }

        private DirectoryPath GetBlenderFolderPathInRoamingFolder()
        {
            DirectoryPath appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToDirectoryPath();
            return appDataPath.GetChildDirectoryPath(BlenderFoundationFolderName, BlenderFolderName);
        }

        private DirectoryPath GetAddonsFolderPath(DirectoryPath blenderVersionFolderPath)
        {
            return blenderVersionFolderPath.GetChildDirectoryPath("scripts", "addons");
        }
    }
}
