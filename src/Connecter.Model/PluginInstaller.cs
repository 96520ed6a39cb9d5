/*
 * Installs, uninstalls and updates plugins that come as zip archives. Installing removes existing
 * files the zip would overwrite, extracts the archive, and records each extracted path in a
 * PluginInstallationInfo registered with the installations provider. Uninstalling deletes the
 * recorded files, then the recorded folders, and removes the record. Updating does an uninstall
 * followed by an install into the same parent folder. Every entry path is resolved against the
 * target folder and must stay inside it.
 */
using Connecter.IO;
using sybelio.Diagnostics;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
namespace Connecter.Model
{
    internal class PluginInstaller
    {
        private readonly IFileSystem mFileSystem;
        private readonly IPluginInstallationsProvider mInstallationsProvider;
        public PluginInstaller(IFileSystem fileSystem, IPluginInstallationsProvider installationsProvider)
        {
            mFileSystem = fileSystem;
            mInstallationsProvider = installationsProvider;
        }
        /// <summary>
        /// The first zip entry must name the plugin's root folder, for example "MyPlugin/". Any
        /// exception becomes a failed PluginResult instead of being thrown to the caller.
        /// </summary>
        public PluginResult InstallPlugin(DirectoryPath pluginsFolderPath, VersionInfo version, byte[] zipData)
        {
            try
            {
                PluginInstallationInfo info = null;
                using (MemoryStream ms = new MemoryStream(zipData))
                {
                    using (ZipArchive zip = new ZipArchive(ms))
                    {
                        string rootFolderName = ExtractPluginRootFolderName(zip);
                        // A zip with no entries gives null here and is rejected before anything on
                        // disk is touched.
                        if (rootFolderName == null)
                        {
                            string error = "Invalid zip file format. The first entry should be the root directory";
                            Log.Error(error);
                            return PluginResult.Failed(new InvalidOperationException(error));
                        }
                        // Existing files are deleted first because ZipArchive.ExtractToDirectory
                        // without an overwrite flag throws when a target file already exists.
                        CleanupPluginFilesFromFolder(pluginsFolderPath, zip);
                        zip.ExtractToDirectory(pluginsFolderPath.FullPath);
                        info = new PluginInstallationInfo(
                            version,
                            pluginsFolderPath.GetChildDirectoryPath(rootFolderName),
                            GetFileSystemItems(zip, pluginsFolderPath));
                    }
                }
                // The record is registered only after extraction succeeded. A failure earlier in
                // the method leaves the provider unchanged.
                mInstallationsProvider.AddOrUpdateInstallation(info);
                return PluginResult.Successful(info);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while extracting Cinema4D plugin to {0}", pluginsFolderPath.FullPath);
                return PluginResult.Failed(ex);
            }
        }
        public Task<IEnumerable<PluginResult>> UninstallPluginsAsync(IEnumerable<PluginInstallationInfo> installations)
        {
            // Each installation is handled on its own on a thread-pool task. A failure adds a
            // failed result for that installation and the loop goes on with the next one.
            return Task.Run<IEnumerable<PluginResult>>(() =>
            {
                var results = new List<PluginResult>();
                foreach (var installation in installations)
                {
                    try
                    {
                        UninstallPlugin(installation);
                        results.Add(PluginResult.Successful(installation));
                    }
                    catch (Exception ex)
                    {
                        results.Add(PluginResult.Failed(ex, installation));
                    }
                }
                return results;
            });
        }
        public Task<IEnumerable<PluginResult>> UpdatePluginsAsync(
            IEnumerable<PluginInstallationInfo> installations,
            VersionInfo version,
            byte[] zipData)
        {
            return Task.Run<IEnumerable<PluginResult>>(() =>
            {
                var results = new List<PluginResult>();
                foreach (var installation in installations)
                {
                    try
                    {
                        // The root folder path is read before uninstalling. For example,
                        // C:\Plugins\MyPlugin gives a parent of C:\Plugins, which is where the new
                        // zip is extracted.
                        var dirPath = DirectoryPath.Create(installation.PluginRootFolderFullPath);
                        UninstallPlugin(installation);
                        var installResult = InstallPlugin(dirPath.Parent, version, zipData);
                        // A failed reinstall is reported against the old installation, so the
                        // caller can tell which one broke. A successful result carries the new
                        // info instead.
                        if(installResult.IsFailed)
                        {
                            results.Add(PluginResult.Failed(installResult.Exception, installation));
                        }
                        else
                        {
                            results.Add(installResult);
                        }
                    }
                    catch (Exception ex)
                    {
                        results.Add(PluginResult.Failed(ex, installation));
                    }
                }
                return results;
            });
        }
        /// <summary>
        /// Turns every entry into an absolute path under the plugins folder. For example,
        /// "MyPlugin/scripts/" becomes C:\Plugins\MyPlugin\scripts. The first item is marked as the
        /// root folder only when it is a folder. The caller has already rejected an empty archive,
        /// so First() has an item here.
        /// </summary>
        private List<PluginFileSystemItem> GetFileSystemItems(ZipArchive zipArchive, DirectoryPath pluginsFolderPath)
        {
            var items = new List<PluginFileSystemItem>();
            for (int i = 0; i < zipArchive.Entries.Count; i++)
            {
                var entry = zipArchive.Entries[i];
                PluginFileSystemItem item = new PluginFileSystemItem(Path.Combine(pluginsFolderPath.FullPath, GetFileSystemItemSubPath(entry)));
                EnsurePathInsideFolder(pluginsFolderPath, item.FullPath);
                item.Type = PathUtil.IsFilePath(item.FullPath) ? FileSystemItemType.File : FileSystemItemType.Folder;
                items.Add(item);
            }
            if (items.First().Type == FileSystemItemType.Folder)
            {
                items.First().IsRootFolder = true;
            }
            return items;
        }
        private string ExtractPluginRootFolderName(ZipArchive zipArchive)
        {
            var firstEntry = zipArchive.Entries.FirstOrDefault();
            if (firstEntry == null)
            {
                return null;
            }
            return GetFileSystemItemSubPath(firstEntry);
        }
        /// <summary>
        /// Only paths that are files and already exist are deleted. Folders are left in place for
        /// the extraction to reuse.
        /// </summary>
        private void CleanupPluginFilesFromFolder(DirectoryPath pluginsFolderPath, ZipArchive zipArchive)
        {
            for (int i = 0; i < zipArchive.Entries.Count; i++)
            {
                var entry = zipArchive.Entries[i];
                string filePath = Path.Combine(pluginsFolderPath.FullPath, GetFileSystemItemSubPath(entry));
                EnsurePathInsideFolder(pluginsFolderPath, filePath);
                if (PathUtil.IsFilePath(filePath) && mFileSystem.FileExists(filePath))
                {
                    // A failed delete throws, which aborts the install, so extraction never meets
                    // a file it cannot replace.
                    if (!mFileSystem.DeleteFile(filePath, false))
                    {
                        throw new UnauthorizedAccessException("Cannot delete file");
                    }
                }
            }
        }
        /// <summary>
        /// Both paths are made absolute, which resolves ".." segments, and trailing separators are
        /// removed before comparing them.
        /// </summary>
        private static void EnsurePathInsideFolder(DirectoryPath folderPath, string path)
        {
            string basePath = Path.GetFullPath(folderPath.FullPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string fullPath = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            // Appending the separator stops a sibling folder from matching. With base C:\Plugins,
            // the path C:\PluginsOld\x is rejected while C:\Plugins\x is accepted. An entry such
            // as "../x.py" resolves to C:\x.py and throws.
            if (!string.Equals(fullPath, basePath, StringComparison.OrdinalIgnoreCase) &&
                !fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Zip entry is outside of the target folder: " + path);
            }
        }
        private string GetFileSystemItemSubPath(ZipArchiveEntry firstEntry)
        {
            // Removes leading and trailing '/' and switches to the platform separator. For
            // example, "MyPlugin/a.py" becomes MyPlugin\a.py on Windows.
            return firstEntry.FullName.Trim('/').Replace('/', Path.DirectorySeparatorChar);
        }
        private void UninstallPlugin(PluginInstallationInfo installation)
        {
            // Files go first. If a delete fails, the exception comes before RemoveInstallation, so
            // the record stays registered.
            DeleteFilesAndFoldersForInstallation(installation);
            mInstallationsProvider.RemoveInstallation(installation);
        }
        private void DeleteFilesAndFoldersForInstallation(PluginInstallationInfo installation)
        {
            var files = installation.InstalledFileSystemItems.Where(i => i.Type == FileSystemItemType.File).ToArray();
            for (int i = 0; i < files.Length; i++)
            {
                var file = files[i];
                if (mFileSystem.FileExists(file.FullPath))
                {
                    if (!mFileSystem.DeleteFile(file.FullPath, false))
                    {
                        throw new UnauthorizedAccessException("Cannot delete file");
                    }
                }
            }
            // Longest paths first means a nested folder such as Root\a\b is tried before Root\a,
            // so each parent can be empty by the time its turn comes.
            var nonRootFolders = installation.InstalledFileSystemItems
                .Where(i => i.Type == FileSystemItemType.Folder && !i.IsRootFolder).OrderByDescending(i => i.FullPath.Length).ToArray();
            for (int i = 0; i < nonRootFolders.Length; i++)
            {
                var folder = nonRootFolders[i];
                mFileSystem.DeleteDirectoryIfEmpty(folder.FullPath);
            }
            // The root folder is tried last, after everything recorded below it.
            var rootFolder = installation.InstalledFileSystemItems.FirstOrDefault(i => i.IsRootFolder);
            if (rootFolder != null)
            {
                mFileSystem.DeleteDirectoryIfEmpty(rootFolder.FullPath);
            }
        }
    }
}
