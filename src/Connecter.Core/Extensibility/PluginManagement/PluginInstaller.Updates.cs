/*
 * Downloads newer plugin archives from the registry and later applies them over the installed
 * plugins. DownloadAvailableUpdates looks up each configured plugin in the registry by GUID and
 * saves a zip, named after the registry name, whenever the versions differ. UpdatePlugins then
 * matches each zip to a config entry by file name, removes the old manifest, assembly and
 * dependencies folder, extracts the archive, reloads the manifest and saves the config. Failures
 * are logged per plugin, so one bad plugin does not stop the others.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;

using sybelio.Diagnostics;

using Connecter.IO;

namespace Connecter.Extensibility.PluginManagement
{
    internal static partial class PluginInstaller
    {
        // Updated file names must have same names as old ones.
        // When updates are extracted they are directly overwritten to replace old plugin that has same name.
        public static void UpdatePlugins(PluginsConfig config, string downloadedUpdatesDirectoryPath, string pluginsDirectoryPath)
        {
            foreach (string pluginZipFileFullPath in Directory.EnumerateFiles(downloadedUpdatesDirectoryPath, "*.zip"))
            {
                try
                {
                    if (File.Exists(pluginZipFileFullPath))
                    {
                        string pluginZipFileName = Path.GetFileNameWithoutExtension(pluginZipFileFullPath);

                        // The zip's name without its extension must equal the plugin name,
                        // ignoring case; an unmatched zip is simply deleted.
                        var pluginConfigEntry = config.Plugins.FirstOrDefault(e => string.Equals(e.Name, pluginZipFileName, StringComparison.OrdinalIgnoreCase));
                        if (pluginConfigEntry != null)
                        {
                            // Get necessary informations for updating plugin.
                            string pluginAssemblyLocation = pluginConfigEntry.GetAssemblyFullPath(pluginsDirectoryPath);
                            string pluginMaifestLocation = pluginConfigEntry.GetAssemblyManifestFullPath(pluginsDirectoryPath);

                            // Clean up files to be updated.
                            File.Delete(pluginMaifestLocation); // Delete manifest located in the plugin directory
                            // File.Delete does nothing when the file is already gone, so a partly
                            // removed plugin can still be updated.
                            File.Delete(pluginAssemblyLocation); // Delete dll located in the plugin directory

                            // Clean up dependencies folder
                            string pluginDependenciesDirectoryPath = Path.Combine(Path.GetDirectoryName(pluginMaifestLocation),
                                                                                  "dependencies");
                            // The dependencies folder beside the manifest is wiped entirely, so
                            // files dropped from the new archive do not linger.
                            if (Directory.Exists(pluginDependenciesDirectoryPath))
                            {
                                Directory.Delete(pluginDependenciesDirectoryPath, true);
                            }

                            // Create directory where plugin gets resotred
                            string pluginDirectoryPath = Path.Combine(pluginsDirectoryPath, pluginZipFileName);
                            if (!Directory.Exists(pluginDirectoryPath))
                            {
                                Directory.CreateDirectory(pluginDirectoryPath);
                            }

                            // Extract content of the plugin zip into plugin directory
                            string destinationRoot = Path.GetFullPath(pluginDirectoryPath + Path.DirectorySeparatorChar);
                            // Each entry path is resolved to a full path and must stay under the
                            // plugin folder. The trailing separator on the root keeps a sibling
                            // folder such as Foo2 from passing the prefix check for Foo.
                            using (ZipArchive archive = ZipFile.OpenRead(pluginZipFileFullPath))
                            {
                                foreach (ZipArchiveEntry entry in archive.Entries)
                                {
                                    string entryPath = Path.GetFullPath(Path.Combine(destinationRoot, entry.FullName));
                                    if (!entryPath.StartsWith(destinationRoot, StringComparison.OrdinalIgnoreCase))
                                    {
                                        throw new IOException("Zip entry is outside of the destination directory.");
                                    }

                                    // Entries with an empty Name are directory entries, so only
                                    // the folder is created.
                                    if (string.IsNullOrEmpty(entry.Name))
                                    {
                                        Directory.CreateDirectory(entryPath);
                                        continue;
                                    }

                                    Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
                                    entry.ExtractToFile(entryPath, true);
                                }
                            }

                            // The manifest is read from its old location, so the archive must
                            // place it at the same path it had before. LoadFromFile also rewrites
                            // the file, with its name set from the file name.
                            var manifest = PluginManifest.LoadFromFile(pluginMaifestLocation);
                            pluginConfigEntry.UpdateFrom(manifest);

                            // The config is saved after each plugin, so earlier updates stay
                            // recorded if a later one fails.
                            config.Save();
                        }
                    }
                    // Runs for matched and unmatched zips alike; when the update throws, the zip
                    // is kept and the error is logged.
                    File.Delete(pluginZipFileFullPath);
                }
                catch (Exception exc)
                {
                    Log.Error(exc, "Error while installing plugin {0}"
                        , Path.GetFileName(pluginZipFileFullPath));
                }
            }
        }

        public static IEnumerable<PluginInfo> DownloadAvailableUpdates(PluginsConfig config, string updatesDownloadDirectoryPath)
        {
            var updates = new List<PluginInfo>();

            using (WebClient client = new WebClient())
            {
                var pluginRegistry = PluginDownloader.DownloadPluginRegistry(client);

                foreach (var pluginConfigEntry in config.Plugins)
                {
                    try
                    {
                        // Matching is by GUID with ordinal string equality, so a renamed plugin is
                        // still found.
                        var pluginRegistryEntry = pluginRegistry.Plugins.FirstOrDefault(p => p.Guid == pluginConfigEntry.Guid);

                        if (pluginRegistryEntry == null)
                        {
                            Log.Error("Cannot find plugin registry entry on the server for plugin {0}", pluginConfigEntry.Name);
                            continue;
                        }

                        // Any difference in version counts as an update, including a registry
                        // version older than the installed one.
                        if (pluginRegistryEntry.Version != pluginConfigEntry.Version)
                        {
                            PluginDownloader.DownloadPlugin(client, pluginRegistryEntry, updatesDownloadDirectoryPath);
                            // Only the name is returned; the zip was saved as that name plus .zip,
                            // ready for UpdatePlugins.
                            updates.Add(new PluginInfo(pluginRegistryEntry.Name));
                        }
                    }
                    catch (Exception exc)
                    {
                        Log.Error(exc, "Error while updating plugin {0}", pluginConfigEntry.Name);
                    }
                }
            }

            return updates;
        }
    }
}
