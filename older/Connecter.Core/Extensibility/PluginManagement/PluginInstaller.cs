namespace Connecter.Extensibility.PluginManagement
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using sybelio.Diagnostics;

    internal static class PluginInstaller
    {
        public const string DependenciesDirectoryName = "dependencies";
        
        private enum InstallStep
        {
            EnsuringDirectory,
            ExtractingArchive,
            LoadingManifest,
            AddingPluginToConfig
        }

        /// <summary>
        /// Installs plugin from a given zip file into a target directory and updates plugins config
        /// adding new entry.
        /// WARNING!: This method removes given plugin archive before returning.
        /// </summary>
        /// <param name="config">Plugins config.</param>
        /// <param name="pluginZipFileFullPath">Full path to plugin archive.</param>
        /// <param name="pluginsDirectoryPath">Path to the plugins target directory.</param>
        /// <returns><see cref="PluginInstallCommandResult"/></returns>
        public static PluginInstallCommandResult InstallPlugin(PluginsConfig config, string pluginZipFileFullPath, string pluginsDirectoryPath)
        {
            if (!File.Exists(pluginZipFileFullPath)) return PluginInstallCommandResult.PluginNotFound;
            var pluginName = Path.GetFileNameWithoutExtension(pluginZipFileFullPath);
            var extractDirectory = Path.Combine(pluginsDirectoryPath, pluginName);
            var currentStep = InstallStep.EnsuringDirectory;
            try
            {
                if (Directory.Exists(extractDirectory))
                {
                    Directory.Delete(extractDirectory, true);
                    Directory.CreateDirectory(extractDirectory);
                }

                currentStep = InstallStep.ExtractingArchive;
                ZipFile.ExtractToDirectory(pluginZipFileFullPath, extractDirectory);

                currentStep = InstallStep.LoadingManifest;
                var manifestFullPath = Connecter.IO.PathUtil.Combine(extractDirectory, String.Format("{0}.manifest", pluginName));
                var manifest = PluginManifest.LoadFromFile(manifestFullPath);

                currentStep = InstallStep.AddingPluginToConfig;
                // A reinstalled plugin replaces its entry instead of being listed twice.
                config.Plugins.RemoveAll(e => string.Equals(e.Name, pluginName, StringComparison.OrdinalIgnoreCase));
                config.Plugins.Add(PluginEntry.FromManifest(manifest, manifestFullPath, true));
                config.Save();

                return PluginInstallCommandResult.Success;
            }
            catch (Exception exc) 
            {
                string currentActivity = String.Empty;
                switch (currentStep)
                {
                    case InstallStep.EnsuringDirectory: 
                        currentActivity = "creating plugin directory";
                        break;
                    case InstallStep.ExtractingArchive: 
                        currentActivity = "extracting plugin archive";
                        break;
                    case InstallStep.LoadingManifest: 
                        currentActivity = "loading manifest file";
                        break;
                }
                Log.Error(exc, "Error occured while {0} for plugin {1}", currentActivity, pluginName);

                if (Directory.Exists(extractDirectory))
                    Directory.Delete(extractDirectory, true);

                return currentStep == InstallStep.EnsuringDirectory ? 
                    PluginInstallCommandResult.FailedToCreateDirectoryForPlugin : 
                    PluginInstallCommandResult.FailedToExtractPlugin;
            }
            finally
            {
                //we don't need this file any more.
                File.Delete(pluginZipFileFullPath);
            }
        }

        /// <summary>
        /// Installs all plugins from given directory containing plugin zip files and updates plugins config appropriately.
        /// By installation it means extracting each zip file into a directory with the same name as the zip file and
        /// deleting zip file afterwards.
        /// </summary>
        /// <param name="config">Plugins config</param>
        /// <param name="downloadsDirectoryPath">Path to the directory containing downloads directory.</param>
        /// <param name="pluginsDirectoryPath">Path to the plugins directory.</param>
        public static void InstallPlugins(PluginsConfig config, 
                                          string downloadsDirectoryPath, 
                                          string pluginsDirectoryPath)
        {
            var zipFileEnumerator = Directory.EnumerateFiles(downloadsDirectoryPath, "*.zip");
            foreach (var zipFileFullPath in zipFileEnumerator)
            {
                try
                {
                    PluginInstaller.InstallPlugin(config, zipFileFullPath, pluginsDirectoryPath);
                }
                catch(Exception exc)
                {
                    Log.Error(exc, "Error while installing plugin {0}", Path.GetFileName(zipFileFullPath));
                }                
            }
        }

        /// <summary>
        /// Updates all plugins installed in plugins path using zip files
        /// from given <paramref name="downloadedUpdatesDirectoryPath"/> directory.
        /// In other words it replaces files with files from downloaded zip.
        /// </summary>
        /// <param name="config">plugins config</param>
        /// <param name="downloadedUpdatesDirectoryPath">Path to the directory containing updated plugin archives.</param>
        /// <param name="pluginsDirectoryPath">Path to the plugins directory.</param>
        public static void UpdatePlugins(PluginsConfig config, 
                                         string downloadedUpdatesDirectoryPath, 
                                         string pluginsDirectoryPath)
        {
            var zipFileEnumerator = Directory.EnumerateFiles(downloadedUpdatesDirectoryPath, "*.zip");
            foreach (var zipFileFullPath in zipFileEnumerator)
            {
                try
                {
                    if (File.Exists(zipFileFullPath))
                    {
                        var pluginZipFileName = Path.GetFileNameWithoutExtension(zipFileFullPath);
                        var pluginConfigEntry = config.Plugins.FirstOrDefault(e => string.Equals(e.Name, pluginZipFileName, StringComparison.OrdinalIgnoreCase));
                        if (pluginConfigEntry != null)
                        {
                            var currentPluginAssemblyFullPath = pluginConfigEntry.GetAssemblyFullPath(pluginsDirectoryPath);
                            var currentPluginManifestFullPath = pluginConfigEntry.GetAssemblyManifestFullPath(pluginsDirectoryPath);
                            File.Delete(currentPluginManifestFullPath);
                            File.Delete(currentPluginAssemblyFullPath);

                            var dependenciesDirectory = Path.Combine(Path.GetDirectoryName(currentPluginManifestFullPath), DependenciesDirectoryName);
                            if (Directory.Exists(dependenciesDirectory))
                            {
                                Directory.Delete(dependenciesDirectory, true);
                            }

                            var extractDirectory = Path.Combine(pluginsDirectoryPath, pluginZipFileName);
                            if (!Directory.Exists(extractDirectory)) Directory.CreateDirectory(extractDirectory);
                            ExtractToDirectoryOverwriting(zipFileFullPath, extractDirectory);
                            
                            var newManifest = PluginManifest.LoadFromFile(currentPluginManifestFullPath);
                            pluginConfigEntry.UpdateFrom(newManifest);
                            config.Save();
                        }
                    }
                    File.Delete(zipFileFullPath);
                }
                catch (Exception exc)
                {
                    Log.Error(exc, "Error while installing plugin {0}", Path.GetFileName(zipFileFullPath));
                }
            }
        }

        /// <summary>
        /// Downloads all available updates for plugins.
        /// </summary>
        /// <param name="config">plugins config</param>
        /// <param name="updatesDownloadDirectoryPath">
        /// Path to the directory where plugin updates should be downloaded to.
        /// Downloaded plugin updates files are named in <code>PluginName.zip</code> format.
        /// </param>
        /// <returns>list of downloaded PluginInfo</returns>
        public static IEnumerable<PluginInfo> DownloadAvailableUpdates(PluginsConfig config, 
                                                                      string updatesDownloadDirectoryPath)
        {
            var updatesDownloaded = new List<PluginInfo>();
            using (var client = new WebClient())
            {
                var registry = PluginDownloader.DownloadPluginRegistry(client);
                foreach (var pluginConfigEntry in config.Plugins)
                {
                    try
                    {
                        var registryEntry = registry.Plugins.FirstOrDefault(p => p.Guid == pluginConfigEntry.Guid);
                        if (registryEntry == null)
                        {
                            Log.Error("Cannot find plugin registry entry on the server for plugin {0}", pluginConfigEntry.Name);
                            continue;
                        }

                        if (registryEntry.Version != pluginConfigEntry.Version)
                        {
                            PluginDownloader.DownloadPlugin(client, registryEntry, updatesDownloadDirectoryPath);
                            updatesDownloaded.Add(new PluginInfo(registryEntry.Name));
                        }
                    }
                    catch(Exception exc)
                    {
                        Log.Error(exc, "Error while updating plugin {0}", pluginConfigEntry.Name);
                    }
                }
            }
            return updatesDownloaded;
        }

        private static void ExtractToDirectoryOverwriting(string zipFileFullPath, string extractDirectory)
        {
            var root = Path.GetFullPath(extractDirectory).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            using (var archive = ZipFile.OpenRead(zipFileFullPath))
            {
                foreach (var entry in archive.Entries)
                {
                    var targetPath = Path.GetFullPath(Path.Combine(root, entry.FullName));
                    if (!targetPath.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                        throw new IOException("Archive entry is outside the target directory.");
                    Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
                    if (entry.Name.Length > 0) entry.ExtractToFile(targetPath, true);
                }
            }
        }
    }
}
