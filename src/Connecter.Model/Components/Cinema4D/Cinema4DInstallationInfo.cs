/*
 * Describes one installed copy of the plugin: its root folder, its version and every path that the
 * install extracted. These records are saved to settings as JSON and later drive uninstall and
 * update.
 */
using Connecter.IO;
using System;
using System.Collections.Generic;

namespace Connecter.Model.Components.Cinema4D
{
    class Cinema4DInstallationInfo
    {
        public string PluginRootFolderFullPath { get; set; }
        public List<Cinema4DFileSystemItem> InstalledFileSystemItems { get; set; }
        public VersionInfo Version { get; set; }

        /// <summary>
        /// Starts with an empty item list. The other constructors chain through here but then
        /// replace that list with the one passed in.
        /// </summary>
        public Cinema4DInstallationInfo()
        {
            InstalledFileSystemItems = new List<Cinema4DFileSystemItem>();
        }

        /// <summary>
        /// Converts the DirectoryPath to its full path string before delegating, so the record
        /// holds only plain strings.
        /// </summary>
        public Cinema4DInstallationInfo(VersionInfo version, DirectoryPath installationFolderPath, List<Cinema4DFileSystemItem> installedFileSystemItems)
            : this(version, installationFolderPath.FullPath, installedFileSystemItems)
        { }

        public Cinema4DInstallationInfo(VersionInfo version, string installationFolderFullPath, List<Cinema4DFileSystemItem> installedFileSystemItems)
            : this()
        {
            Version = version;
            PluginRootFolderFullPath = installationFolderFullPath;
            InstalledFileSystemItems = installedFileSystemItems;
        }
    }
}
