using Connecter.IO;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Components.Integration
{
    /// <summary>
    /// Reads information about plugin installations from plugin folders.
    /// </summary>
    internal class PluginDirectoryReader
    {
        private readonly IFileSystem mFileSystem;

        public PluginDirectoryReader(IFileSystem fileSystem)
        {
            mFileSystem = fileSystem;
        }

        /// <summary>
        /// Reads information about all plugins from the given folders.
        /// </summary>
        /// <param name="pluginFolderPaths">Folders from which plugin installations should be read.</param>
        /// <returns>Information about all plugins from the given folders.</returns>
        public async Task<IEnumerable<PluginInstallationInfo>> ReadInstallationInfoListAsync(
            IEnumerable<DirectoryPath> pluginFolderPaths)
        {
            var installationInfoList = new List<PluginInstallationInfo>();
            // Folders are read one after another, so the result keeps the input order and holds
            // one entry per folder, even for folders without a manifest.
            foreach (var pluginFolderPath in pluginFolderPaths)
            {
                var installationInfo = await ReadInstallationInfoAsync(pluginFolderPath).ConfigureAwait(false);

                installationInfoList.Add(installationInfo);
            }

            return installationInfoList;
        }

        /// <summary>
        ///  Reads plugin installation information from the contents of the plugin folder.
        /// Currently implemented based on the version of the plugin in the manifest.json file.
        /// </summary>
        /// <param name="pluginFolderPath">A folder from which information about a plugin installation is to be read.</param>
        /// <returns>Information about a plugin installation in the given folder.</returns>
        /// <remarks>
        /// If the folder does not contain a manifest.json file, the PluginInstallationInfo.Version will be VersionInfo.Empty because
        /// we are not able to obtain the plugin version.
        /// </remarks>
        public async Task<PluginInstallationInfo> ReadInstallationInfoAsync(DirectoryPath pluginFolderPath)
        {
            // The item list is built from the folder contents alone and does not depend on whether
            // a manifest is found.
            var installedFiles = GetInstalledFileSystemItems(pluginFolderPath);
            var version = await ReadVersionAsync(pluginFolderPath).ConfigureAwait(false);

            return new PluginInstallationInfo(version, pluginFolderPath, installedFiles);
        }

        private IEnumerable<PluginFileSystemItem> GetInstalledFileSystemItems(DirectoryPath pluginFolderPath)
        {
            // The root folder goes first and is the only item flagged as root. The remover relies
            // on this flag to delete the root after everything else.
            var installedFiles = new List<PluginFileSystemItem>
            {
                new PluginFileSystemItem(pluginFolderPath.FullPath, FileSystemItemType.Folder, isRootFolder: true)
            };

            // AllDirectories includes nested subfolders at any depth. Folders keep the order in
            // which they are enumerated and are added before any file.
            var installedFolders = mFileSystem
                .EnumerateDirectories(pluginFolderPath.FullPath, SearchOption.AllDirectories)
                .Select(folderPath => new PluginFileSystemItem(folderPath, FileSystemItemType.Folder, isRootFolder: false));

            installedFiles.AddRange(installedFolders);

            // Files from all depths follow the folders. No sorting is applied here, so the
            // enumeration order is kept.
            var installedSortedFiles = mFileSystem
                .EnumerateFiles(pluginFolderPath.FullPath, "*", SearchOption.AllDirectories)
                .Select(filePath => new PluginFileSystemItem(filePath, FileSystemItemType.File, isRootFolder: false));

            installedFiles.AddRange(installedSortedFiles);

            return installedFiles;
        }

        /// <summary>
        /// Reads the version from the manifest that is stored in a plugin folder.
        /// </summary>
        /// <param name="pluginFolderPath">A plugin folder from which version is to be read.</param>
        /// <returns>Plugin version. If the manifest is not available, EMPTY VERSION is returned.</returns>
        public async Task<VersionInfo> ReadVersionAsync(DirectoryPath pluginFolderPath)
        {
            var manifest = await ReadManifestAsync(pluginFolderPath).ConfigureAwait(false);

            // A missing manifest is not an error. The installation is still reported, with
            // VersionInfo.Empty as its version.
            var version = manifest != null
               ? manifest.Version
               : VersionInfo.Empty;

            return version;
        }

        /// <summary>
        /// Tries to read a plugin manifest from the given plugin root folder.
        /// </summary>
        /// <param name="pluginFolderPath">A folder of a plugin installation from which the manifest is to be read.</param>
        /// <returns>The manifest content. Returns null if the manifest file cannot be found.</returns>
        public async Task<PluginManifest> ReadManifestAsync(DirectoryPath pluginFolderPath)
        {
            // The whole tree is searched, not just the root. The first file named manifest.json
            // that is enumerated is used, so a subfolder's manifest can supply the version.
            var manifestFile = mFileSystem
                .EnumerateFileInfos(pluginFolderPath.FullPath, "*", SearchOption.AllDirectories)
                .FirstOrDefault(f => DirectoryUtils.EqualPaths(f.Name, "manifest.json", false));

            if (manifestFile != null)
            {
                return await PluginManifestSerializer
                    .DeserializeFromFileAsync(mFileSystem, manifestFile.FullName.ToFilePath())
                    .ConfigureAwait(false);
            }

            // Returned only when no file named manifest.json exists anywhere under the folder.
            return null;
        }
    }
}
