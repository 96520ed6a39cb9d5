/*
 * Records what one plugin installation put on disk: its version, the full path of its root folder,
 * and one PluginFileSystemItem per zip entry. Each item holds a full path, whether it is a file or
 * a folder, and whether it is the installation's root folder. PluginInstaller fills these records
 * when it extracts a zip. It later walks the same list to delete the files and folders of an
 * installation.
 */
using Connecter.IO;
using Connecter.Model.Components;
using sybelio;
using sybelio.ComponentModel;
using sybelio.Diagnostics;
using sybelio.IO;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO.Compression;
namespace Connecter.Model
{
    internal class PluginInstallationInfo
    {
        public string PluginRootFolderFullPath { get; set; }
        public List<PluginFileSystemItem> InstalledFileSystemItems { get; set; }
        public VersionInfo Version { get; set; }
        /// <summary>
        /// Empty constructor
        /// </summary>
        public PluginInstallationInfo()
        {
            // The list starts empty, so code using the parameterless constructor can add to it
            // without a null check. The three-argument constructor chains here and then replaces
            // the list with the one it is given.
            InstalledFileSystemItems = new List<PluginFileSystemItem>();
        }
        /// <summary>
        /// Only the folder's FullPath string is kept, through the string overload.
        /// </summary>
        public PluginInstallationInfo(
            VersionInfo version,
            DirectoryPath installationFolderPath,
            List<PluginFileSystemItem> installedFileSystemItems) : this(
                version,
                installationFolderPath.FullPath,
                installedFileSystemItems)
        {
        }
        public PluginInstallationInfo(
            VersionInfo version,
            string installationFolderFullPath,
            List<PluginFileSystemItem> installedFileSystemItems) : this()
        {
            Version = version;
            PluginRootFolderFullPath = installationFolderFullPath;
            InstalledFileSystemItems = installedFileSystemItems;
        }
    }
    internal class PluginFileSystemItem
    {
        /// <summary>
        /// Set only on the first item of an installation, and only when that item is a folder. The
        /// uninstall step removes this folder last.
        /// </summary>
        public bool IsRootFolder { get; set; }
        public string FullPath { get; set; }
        /// <summary>
        /// Stays at the enum's default value when the one-argument constructor is used, until Type
        /// is assigned.
        /// </summary>
        public FileSystemItemType Type { get; set; }
        /// <summary>
        /// Empty constructor
        /// </summary>
        public PluginFileSystemItem()
        {
        }
        /// <summary>
        /// Constructs a filesystem item
        /// </summary>
        public PluginFileSystemItem(string fullPath)
        {
            FullPath = fullPath;
        }
        /// <summary>
        /// Constructs a filesytem item
        /// </summary>
        public PluginFileSystemItem(string fullPath, FileSystemItemType type)
        {
            FullPath = fullPath;
            Type = type;
        }
    }
}
