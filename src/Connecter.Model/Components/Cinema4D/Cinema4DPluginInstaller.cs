/*
 * Installs, uninstalls and updates the Cinema 4D plugin that is embedded in the assembly resources
 * as a zip archive. To install, it deletes files the archive would write, extracts the archive
 * under the chosen plugins folder, records every extracted path and saves that record through
 * Cinema4DComponentSettings. To uninstall, it walks a saved record, deleting its files, then its
 * subfolders deepest first, then the root folder, and drops the record from settings. To update,
 * it uninstalls each saved record and reinstalls into the parent of its root folder. Both batch
 * operations run in a thread-pool task and return one result per record.
 */
using Connecter.IO;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Model.Components.Cinema4D
{
    class Cinema4DPluginInstaller
    {
        readonly IFileSystem mFileSystem;
        readonly Cinema4DComponentSettings mSettings;

        /// <summary>
        /// Version written into every installation record that InstallPlugin creates.
        /// </summary>
        public static readonly VersionInfo CurrentVersion = new VersionInfo(1, 0, 41);

        public Cinema4DPluginInstaller(IFileSystem fileSystem, Cinema4DComponentSettings settings)
        {
            mFileSystem = fileSystem;
            mSettings = settings;
        }

        /// <summary>
        /// Failures are returned, not thrown: an archive with no entries, or any exception, yields
        /// a Failed result. The first archive entry names the plugin root, so an entry "MyPlugin/"
        /// gives a record root of pluginsFolder\MyPlugin. Settings are updated only after
        /// extraction succeeds, so a failure leaves the saved list unchanged.
        /// </summary>
        public Cinema4DPluginResult InstallPlugin(DirectoryPath pluginsFolderPath)
        {
            try
            {
                Cinema4DInstallationInfo result = null;
                using (MemoryStream stream = new MemoryStream(Properties.Resources.Cinema4DPlugin))
                {
                    using (ZipArchive archive = new ZipArchive(stream))
                    {
                        string rootFolderName = ExtractPluginRootFolderName(archive);
                        if (rootFolderName == null)
                        {
                            string message = "Invalid zip file format. The first entry should be the root directory";
                            sybelio.Diagnostics.Log.Error(message);
                            return Cinema4DPluginResult.Failed(new InvalidOperationException(message));
                        }
                            
                        // ZipArchive.ExtractToDirectory throws when a target file already exists,
                        // so files left at the same paths by an earlier install are deleted first.
                        // Folders can stay, because extracting into an existing folder works.
                        CleanupPluginFilesFromFolder(pluginsFolderPath, archive);
                        archive.ExtractToDirectory(pluginsFolderPath.FullPath);
                        result = new Cinema4DInstallationInfo(CurrentVersion, pluginsFolderPath.GetChildDirectoryPath(rootFolderName), GetFileSystemItems(archive, pluginsFolderPath));
                    }
                }

                mSettings.AddOrUpdateInstallation(result);

                return Cinema4DPluginResult.Successful(result);
            }
            catch (Exception ex)
            {
                sybelio.Diagnostics.Log.Error(ex, "Error while extracting Cinema4D plugin to {0}", pluginsFolderPath.FullPath);
                return Cinema4DPluginResult.Failed(ex);
            }
        }
        /// <summary>
        /// Maps each archive entry to an absolute path under the plugins folder and classifies it
        /// with PathUtil.IsFilePath. Only the first item can become the root, and only if it is
        /// classified as a folder. First() needs at least one entry; InstallPlugin rejects an empty
        /// archive before calling this.
        /// </summary>
        List<Cinema4DFileSystemItem> GetFileSystemItems(ZipArchive zipArchive, DirectoryPath pluginsFolderPath)
        {
            List<Cinema4DFileSystemItem> result = new List<Cinema4DFileSystemItem>();
            for (int i = 0; i < zipArchive.Entries.Count; i++)
            {
                ZipArchiveEntry entry = zipArchive.Entries[i];
                var item = new Cinema4DFileSystemItem(Path.Combine(pluginsFolderPath.FullPath, GetFileSystemItemSubPath(entry)));
                item.Type = PathUtil.IsFilePath(item.FullPath) ? FileSystemItemType.File : FileSystemItemType.Folder;
                result.Add(item);
            }

            if (result.First().Type == FileSystemItemType.Folder)
            {
                result.First().IsRootFolder = true;
            }

            return result;
        }

        /// <summary>
        /// Returns null only when the archive has no entries. Otherwise it returns the first
        /// entry's name with its slashes trimmed, which relies on the archive listing its root
        /// directory first.
        /// </summary>
        string ExtractPluginRootFolderName(ZipArchive zipArchive)
        {
            ZipArchiveEntry firstEntry = zipArchive.Entries.FirstOrDefault();
            if (firstEntry == null)
                return null;

            return GetFileSystemItemSubPath(firstEntry);
        }
        /// <summary>
        /// Deletes only paths that are classified as files; folder entries are left alone.
        /// </summary>
        void CleanupPluginFilesFromFolder(DirectoryPath pluginsFolderPath, ZipArchive zipArchive)
        {
            for (int i = 0; i < zipArchive.Entries.Count; i++)
            {
                ZipArchiveEntry entry = zipArchive.Entries[i];
                string pluginFilePath = Path.Combine(pluginsFolderPath.FullPath, GetFileSystemItemSubPath(entry));
                if (PathUtil.IsFilePath(pluginFilePath))
                {
                    mFileSystem.DeleteFile(pluginFilePath, false);
                }
            }
        }
        /// <summary>
        /// Turns a zip entry name into a relative OS path. Leading and trailing '/' are trimmed and
        /// the remaining ones become the platform separator, so "MyPlugin/res/" becomes
        /// "MyPlugin\res" on Windows.
        /// </summary>
        string GetFileSystemItemSubPath(ZipArchiveEntry firstEntry)
        {
            return firstEntry.FullName.Trim(new char[] { '/' }).Replace('/', Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Each stored record yields one result: Successful, or Failed carrying the exception and
        /// that record. A failure on one record does not stop the loop.
        /// </summary>
        public Task<IEnumerable<Cinema4DPluginResult>> UninstallPluginsAsync()
        {
            return Task.Run<IEnumerable<Cinema4DPluginResult>>(() =>
            {
                List<Cinema4DPluginResult> result = new List<Cinema4DPluginResult>();
                IEnumerable<Cinema4DInstallationInfo> installations = mSettings.Installations;
                foreach (Cinema4DInstallationInfo item in installations)
                {
                    try
                    {
                        UninstallPlugin(item);
                        result.Add(Cinema4DPluginResult.Successful(item));
                    }
                    catch (Exception ex)
                    {
                        result.Add(Cinema4DPluginResult.Failed(ex, item));
                    }
                }

                return result;
            });
        }

        /// <summary>
        /// The plugins folder is taken as the parent of the stored root, so root
        /// C:\Plugins\MyPlugin reinstalls into C:\Plugins. A failed install is rewrapped so that
        /// its result carries the old record. A successful result carries the new record stamped
        /// with CurrentVersion. If the uninstall throws, the reinstall is skipped for that record.
        /// </summary>
        public Task<IEnumerable<Cinema4DPluginResult>> UpdatePluginsAsync()
        {
            return Task.Run<IEnumerable<Cinema4DPluginResult>>(() =>
            {
                List<Cinema4DPluginResult> result = new List<Cinema4DPluginResult>();
                IEnumerable<Cinema4DInstallationInfo> installations = mSettings.Installations;
                foreach (Cinema4DInstallationInfo item in installations)
                {
                    try
                    {
                        DirectoryPath directory = DirectoryPath.Create(item.PluginRootFolderFullPath);


                        UninstallPlugin(item);
                        var installResult = InstallPlugin(directory.Parent);
                        if (installResult.IsFailed)
                            result.Add(Cinema4DPluginResult.Failed(installResult.Exception, item));
                        else
                            result.Add(installResult);
                    }
                    catch (Exception ex)
                    {
                        result.Add(Cinema4DPluginResult.Failed(ex, item));
                    }
                }

                return result;
            });
        }
        /// <summary>
        /// Files are deleted before the record is removed. If deleting throws, the record stays
        /// saved and can be processed again later.
        /// </summary>
        void UninstallPlugin(Cinema4DInstallationInfo installation)
        {
            DeleteFilesAndFoldersForInstallation(installation);
            mSettings.RemoveInstallation(installation);
        }

        /// <summary>
        /// A file is deleted only if it exists, so a file that is already gone is not an error.
        /// Subfolders are sorted by path length, longest first, so ...\MyPlugin\res\icons is
        /// handled before ...\MyPlugin\res. Inner folders are emptied before their parents are
        /// checked, and the root folder comes last for the same reason.
        /// </summary>
        void DeleteFilesAndFoldersForInstallation(Cinema4DInstallationInfo installation)
        {
            var files = installation.InstalledFileSystemItems.Where(i => i.Type == FileSystemItemType.File).ToArray();
            foreach (var item in files)
            {
                if(mFileSystem.FileExists(item.FullPath))
                    mFileSystem.DeleteFile(item.FullPath, false);
            }

            var directories = installation.InstalledFileSystemItems.Where(i => i.Type == FileSystemItemType.Folder && !i.IsRootFolder).OrderByDescending(i => i.FullPath.Length).ToArray();
            foreach (var item in directories)
            {
                mFileSystem.DeleteDirectoryIfEmpty(item.FullPath);
            }

            var rootFolder = installation.InstalledFileSystemItems.FirstOrDefault(i => i.IsRootFolder);
            if(rootFolder != null)
                mFileSystem.DeleteDirectoryIfEmpty(rootFolder.FullPath);
        }
    }
}
