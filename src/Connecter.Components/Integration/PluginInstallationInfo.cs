/*
 * Holds the record of one plugin installation: its root folder, the file system items placed
 * there, and its version. Two records count as the same installation when their root folders
 * compare equal.
 */
using Connecter.IO;
using System.Collections.Generic;

namespace Connecter.Components.Integration {
    internal class PluginInstallationInfo {
        public DirectoryPath PluginRootFolderFullPath { get; set; }
        public IEnumerable<PluginFileSystemItem> InstalledFileSystemItems { get; set; }
        public VersionInfo Version { get; set; }

        /// <summary>
        /// Starts with an empty list, so InstalledFileSystemItems is not null on objects built
        /// without arguments.
        /// </summary>
        public PluginInstallationInfo() {
            InstalledFileSystemItems = new List<PluginFileSystemItem>();
        }

        public PluginInstallationInfo(
            VersionInfo version,
            DirectoryPath installationFolderFullPath,
            IEnumerable<PluginFileSystemItem> installedFileSystemItems
            ) : this() {

            Version = version;
            PluginRootFolderFullPath = installationFolderFullPath;
            InstalledFileSystemItems = installedFileSystemItems;
        }

        /// <summary>
        /// Uses the == operator of DirectoryPath on the two root folders, and other must not be
        /// null because its property is read directly.
        /// </summary>
        public bool HasSameRootFolderAs(PluginInstallationInfo other) {
            return PluginRootFolderFullPath == other.PluginRootFolderFullPath;
        }
    }

    internal class PluginFileSystemItem {
        public bool IsRootFolder { get; set; }
        public string FullPath { get; set; }
        public FileSystemItemType Type { get; set; }

        public PluginFileSystemItem() { }

        public PluginFileSystemItem(string fullPath) {
            FullPath = fullPath;
        }

        /// <summary>
        /// isRootFolder defaults to false, so callers mark an item as a root folder only by passing
        /// true or by setting the property.
        /// </summary>
        public PluginFileSystemItem(string fullPath, FileSystemItemType type, bool isRootFolder = false) {
            FullPath = fullPath;
            Type = type;
            IsRootFolder = isRootFolder;
        }
    }
}
