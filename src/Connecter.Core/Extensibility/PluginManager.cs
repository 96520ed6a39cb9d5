using Connecter.Extensibility.Integration;
using Connecter.Extensibility.PluginManagement;
using Connecter.IO;
using Connecter.Threading;
using sybelio.Diagnostics;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

namespace Connecter.Extensibility
{
    /// <summary>
    /// Static manager that finds, installs, uninstalls and updates plugins under a plugins
    /// directory and keeps its own data in a working directory under app data. Initialize must run
    /// first to set the paths, create the directories and prepare the ActionsStore. At startup,
    /// GetPluginAssemblyPaths loads plugins.config, applies queued removals, pending updates and
    /// pending installs, and then narrows the entries to loadable assembly paths while recording a
    /// status for each entry. The async install, uninstall and installed-list calls serialize on
    /// one AsyncLock, while GetPluginAssemblyPaths and the update download do not take it.
    /// </summary>
    public static class PluginManager
    {
        /// <summary>
        /// Both the config's SDK version and each plugin's TargetSdkVersion are compared to this
        /// exact string, so any other value, even a close one, counts as incompatible.
        /// </summary>
        private const string SdkVersion = "0.3.0";
        private const string PluginConfigFileName = "plugins.config";
        /// <summary>
        /// Serializes the loading and saving of plugins.config across the install, uninstall and
        /// installed-list calls.
        /// </summary>
        private static readonly AsyncLock mLock = new AsyncLock();

        /// <summary>
        /// Each GetPluginAssemblyPaths call appends one status per config entry, and
        /// ImmutableList.Add returns a new list that replaces the field, so a caller still
        /// enumerating an earlier result is not affected.
        /// </summary>
        private static ImmutableList<PluginStatus> mActivePluginsStatus = ImmutableList<PluginStatus>.Empty;
        private static bool mIsInitialized;
        private static string mPluginsDirectoryPath;
        private static string mWorkingDirectoryPath;
        private static string mPluginsConfigFilePath;
        private static string mUpdatesDownloadDirectoryPath;
        private static string mPluginsDownloadDirectoryPath;
        private static ActionsStore mActionsStore;

        /// <summary>
        /// Must be called before any other member, because every path field and mActionsStore stay
        /// null until it runs. For example, appDataDirectory "data" gives a working directory of
        /// data/components_data/PluginManager, with PendingUpdates and PendingInstalls beneath it.
        /// </summary>
        public static void Initialize(string pluginsDirectoryPath, string appDataDirectory)
        {
            mPluginsDirectoryPath = pluginsDirectoryPath;
            mWorkingDirectoryPath = Path.Combine(appDataDirectory, "components_data", "PluginManager");
            mUpdatesDownloadDirectoryPath = Path.Combine(mWorkingDirectoryPath, "PendingUpdates");
            mPluginsDownloadDirectoryPath = Path.Combine(mWorkingDirectoryPath, "PendingInstalls");

            if (!Directory.Exists(mWorkingDirectoryPath))
            {
                Directory.CreateDirectory(mWorkingDirectoryPath);
            }

            if (!Directory.Exists(mUpdatesDownloadDirectoryPath))
            {
                Directory.CreateDirectory(mUpdatesDownloadDirectoryPath);
            }

            if (!Directory.Exists(mPluginsDownloadDirectoryPath))
            {
                Directory.CreateDirectory(mPluginsDownloadDirectoryPath);
            }

            if (!Directory.Exists(mPluginsDirectoryPath))
            {
                Directory.CreateDirectory(mPluginsDirectoryPath);
            }

            mActionsStore = new ActionsStore(mWorkingDirectoryPath);
            // The config file lives in the plugins directory itself, not in the working directory.
            mPluginsConfigFilePath = Path.Combine(mPluginsDirectoryPath, PluginConfigFileName);

            // Makes sure actions.json exists before ApplyPendingPluginActions or
            // UninstallPluginAsync reads it.
            mActionsStore.Initialize();

            mIsInitialized = true;
        }

        /// <summary>
        /// Startup entry point, run without mLock. It stamps the current SDK version on the loaded
        /// config, applies the pending actions, collects the paths, and then saves the config so
        /// that the stamped version and any manifest paths found during the scan are kept.
        /// </summary>
        public static IEnumerable<string> GetPluginAssemblyPaths()
        {
            var config = PluginsConfig.LoadFromFile(mPluginsConfigFilePath, SdkVersion);

            if (config.SdkVersion != SdkVersion)
            {
                config.SdkVersion = SdkVersion;
            }

            // Pending actions run before the scan so that plugins updated or installed from the
            // pending folders are scanned in this same pass.
            ApplyPendingPluginActions(config);

            var result = GetPluginAssemblyPaths(config);

            // A file that could not be read is left as it is rather than replaced by an empty list.
            if (!config.IsUnreadable)
            {
                config.Save();
            }

            return result;
        }

        /// <summary>
        /// Names are read straight from plugins.config under the lock, so an uninstalled plugin is
        /// already left out even while its files are still on disk.
        /// </summary>
        public static async Task<IEnumerable<PluginInfo>> GetInstallledPluginsAsync()
        {
            using (await mLock.AcquireLockAsync().ConfigureAwait(false))
            {
                var config = PluginsConfig.LoadFromFile(mPluginsConfigFilePath, SdkVersion);
                return config.Plugins.Select(p => new PluginInfo(p.Name)).ToArray();
            }
        }

        /// <summary>
        /// Queries the remote registry on a thread-pool thread and takes no lock, because the local
        /// config is not touched.
        /// </summary>
        public static Task<IEnumerable<PluginInfo>> GetAvailablePluginsAsync()
        {
            return Task.Run<IEnumerable<PluginInfo>>(() =>
            {
                using (var client = new WebClient())
                {
                    var registry = PluginDownloader.DownloadPluginRegistry(client);
                    return registry.Plugins.Select(p => new PluginInfo(p.Name)).ToArray();
                }
            });
        }

        /// <summary>
        /// The checks run in order: already installed, not found in the registry, then a
        /// TargetSdkVersion that differs from SdkVersion. Only after all three pass is the package
        /// downloaded into PendingInstalls and passed to PluginInstaller along with the loaded
        /// config.
        /// </summary>
        public static async Task<PluginInstallCommandResult> InstallPluginAsync(string pluginName)
        {
            using (await mLock.AcquireLockAsync().ConfigureAwait(false))
            using (var client = new WebClient())
            {
                var config = PluginsConfig.LoadFromFile(mPluginsConfigFilePath, SdkVersion);
                // This name comparison is ordinal and case-sensitive, whereas UninstallPluginAsync
                // matches names without regard to case.
                if (config.Plugins.Any(p => p.Name == pluginName))
                {
                    return PluginInstallCommandResult.PluginAlreadyInstalled;
                }

                var pluginRegistry = PluginDownloader.DownloadPluginRegistryEntry(client, pluginName);
                if (pluginRegistry == null)
                {
                    return PluginInstallCommandResult.PluginNotFound;
                }

                if (pluginRegistry.TargetSdkVersion != SdkVersion)
                {
                    return PluginInstallCommandResult.PluginNotCompatible;
                }

                var downloadedPluginPackagePath = PluginDownloader.DownloadPlugin(client, pluginRegistry, mPluginsDownloadDirectoryPath);
                return PluginInstaller.InstallPlugin(config, downloadedPluginPackagePath, mPluginsDirectoryPath);
            }
        }

        /// <summary>
        /// Removes the entry from plugins.config at once and queues a RemovePlugin action, so the
        /// plugin's files stay on disk until the next GetPluginAssemblyPaths run deletes them.
        /// </summary>
        public static async Task<PluginUninstallCommandResult> UninstallPluginAsync(string pluginName)
        {
            using (await mLock.AcquireLockAsync().ConfigureAwait(false))
            {
                var config = PluginsConfig.LoadFromFile(mPluginsConfigFilePath, SdkVersion);
                var plugin = config.Plugins.FirstOrDefault(p => string.Equals(p.Name, pluginName, StringComparison.OrdinalIgnoreCase));
                if (plugin == null)
                {
                    return PluginUninstallCommandResult.PluginNotInstalled;
                }
                else
                {
                    // The config is saved before the action is queued, so if StoreAction throws,
                    // the entry is gone from the config while its directory stays on disk with no
                    // queued removal.
                    config.Plugins.Remove(plugin);

                    config.Save();

                    // Uses the name as stored in the config rather than the caller's casing.
                    mActionsStore.StoreAction(PluginActions.CreateRemovePluginAction(plugin.Name));

                    return PluginUninstallCommandResult.Success;
                }
            }
        }

        /// <summary>
        /// Runs on the thread pool without mLock and returns an empty result without calling
        /// PluginInstaller when no plugins are configured. Downloaded updates go to PendingUpdates,
        /// and UpdatePlugins applies them on the next GetPluginAssemblyPaths run.
        /// </summary>
        public static Task<IEnumerable<PluginInfo>> DownloadAvailableUpdatesAsync()
        {
            return Task.Run(() =>
            {
                var config = PluginsConfig.LoadFromFile(mPluginsConfigFilePath, SdkVersion);
                if (config.Plugins.Count == 0)
                {
                    return Enumerable.Empty<PluginInfo>();
                }

                return PluginInstaller.DownloadAvailableUpdates(config, mUpdatesDownloadDirectoryPath);
            });
        }

        /// <summary>
        /// Returns the immutable snapshot that is current at the time of the call.
        /// </summary>
        public static IEnumerable<PluginStatus> GetActivePluginsStatus()
        {
            return mActivePluginsStatus;
        }

        /// <summary>
        /// Each config entry yields exactly one status, added in the finally block even when a
        /// continue skips the entry or an exception escapes. The status reads Active only when
        /// every check passes and the path has been added. The checks run in order: manifest path,
        /// enabled flag, SDK version, assembly path, file existence, then dependencies.
        /// </summary>
        private static IEnumerable<string> GetPluginAssemblyPaths(PluginsConfig config)
        {
            var pluginAssemblyPaths = new List<string>();
            foreach (var pluginEntry in config.Plugins)
            {
                var pluginStatus = new PluginStatus(pluginEntry.Name, "Inactive");

                try
                {
                    // A missing manifest path is looked up by Guid and stored on the entry, and
                    // the caller saves the config afterward, so later runs can skip the directory
                    // search.
                    if (string.IsNullOrEmpty(pluginEntry.AssemblyManifestPath))
                    {
                        pluginEntry.AssemblyManifestPath = FindAssemblyManifestRelativePath(pluginEntry);
                    }

                    // Entries whose manifest cannot be found are skipped without logging, unlike
                    // the checks below.
                    if (string.IsNullOrEmpty(pluginEntry.AssemblyManifestPath))
                    {
                        continue;
                    }

                    // The enabled check comes after the manifest lookup, so disabled plugins still
                    // get their manifest path recorded.
                    if (!pluginEntry.IsEnabled)
                    {
                        continue;
                    }

                    if (string.IsNullOrEmpty(pluginEntry.TargetSdkVersion))
                    {
                        Log.Error("TargetSdkVersion of plugin {0} is empty", pluginEntry.Name);
                        continue;
                    }
                    else if (!string.Equals(pluginEntry.TargetSdkVersion, SdkVersion))
                    {
                        Log.Error("Plugin {0} is not compatible with this version TargetSdkVersion {1}, SdkVersion {2}", pluginEntry.Name, pluginEntry.TargetSdkVersion, SdkVersion);
                        continue;
                    }

                    if (string.IsNullOrEmpty(pluginEntry.AssemblyPath))
                    {
                        Log.Error("AssemblyPath of plugin {0} is empty", pluginEntry.Name);
                        continue;
                    }

                    var pluginAssemblyPath = pluginEntry.GetAssemblyFullPath(mPluginsDirectoryPath);

                    if (!File.Exists(pluginAssemblyPath))
                    {
                        Log.Error("Assembly with path {0} of plugin {1} doesn't exist", pluginAssemblyPath, pluginEntry.Name);
                        continue;
                    }

                    // Dependencies are looked for in a "dependencies" folder beside the plugin
                    // assembly, and each *.dll there is loaded with Assembly.LoadFrom before the
                    // plugin's path is returned.
                    var dependenciesDirectoryPath = Path.Combine(Path.GetDirectoryName(pluginAssemblyPath), "dependencies");
                    if (Directory.Exists(dependenciesDirectoryPath))
                    {
                        IEnumerable<string> dependentAssemblyPaths;
                        try
                        {
                            dependentAssemblyPaths = Directory.GetFiles(dependenciesDirectoryPath, "*.dll");
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Error while loading dependencies for plugin {0}", pluginEntry.Name);
                            // This continue belongs to the outer loop, so the plugin is skipped
                            // with its status left Inactive.
                            continue;
                        }

                        bool errorOccurred = false;
                        foreach (var dependentAssemblyPath in dependentAssemblyPaths)
                        {
                            try
                            {
                                // Assemblies loaded before a failure stay loaded, even though the
                                // plugin is then marked Inactive.
                                Assembly.LoadFrom(dependentAssemblyPath);
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex, "Error while loading dependent assembly {0} for {1}", dependentAssemblyPath, pluginEntry.Name);
                                errorOccurred = true;
                                break;
                            }
                        }

                        // The break only leaves the dependency loop, so this flag carries the
                        // failure out to skip the plugin.
                        if (errorOccurred)
                        {
                            continue;
                        }
                    }

                    // !IMPORTANT: Currently only each plugin hust have 1 assembly
                    pluginStatus = new PluginStatus(pluginEntry.Name, "Active");

                    // Only the main assembly path is returned; the dependencies were already
                    // loaded above.
                    pluginAssemblyPaths.Add(pluginAssemblyPath);
                }
                finally
                {
                    mActivePluginsStatus = mActivePluginsStatus.Add(pluginStatus);
                }
            }
            return pluginAssemblyPaths;
        }

        /// <summary>
        /// Loads every *.manifest file under the plugins directory, recursively, returns the first
        /// one whose Guid matches, and returns null if none does. The relative path is made by
        /// cutting off the directory prefix, so a plugins directory /p with no trailing separator
        /// and a manifest at /p/Foo/a.manifest give /Foo/a.manifest.
        /// </summary>
        private static string FindAssemblyManifestRelativePath(PluginEntry pluginConfigEntry)
        {
            foreach (var manifestPath in Directory.EnumerateFiles(mPluginsDirectoryPath, "*.manifest", SearchOption.AllDirectories))
            {
                var manifest = PluginManifest.LoadFromFile(manifestPath);
                if (manifest.Guid == pluginConfigEntry.Guid)
                {
                    var directoryPathLength = mPluginsDirectoryPath.Length;
                    return manifestPath.Substring(directoryPathLength);
                }
            }

            return null; // Not found
        }

        /// <summary>
        /// For each RemovePlugin action, deletes the directory named by the action's data under the
        /// plugins directory and leaves actions with other names in the store. Pending updates and
        /// then pending installs follow, and both change the config that the caller later saves.
        /// </summary>
        private static void ApplyPendingPluginActions(PluginsConfig config)
        {
            // The returned list is a separate copy, so deleting actions from the store inside this
            // loop does not disturb the enumeration.
            var actions = mActionsStore.GetActions();
            foreach (var action in actions)
            {
                if (action.Name == "RemovePlugin")
                {
                    var pluginDirectoryToRemovePath = PathUtil.Combine(mPluginsDirectoryPath, action.Data);
                    try
                    {
                        if (Directory.Exists(pluginDirectoryToRemovePath))
                        {
                            Directory.Delete(pluginDirectoryToRemovePath, recursive: true);
                        }

                        // The action is dropped only once the directory is confirmed absent, so a
                        // failed delete is retried on the next run, and an action whose directory
                        // was already missing is cleared.
                        if (!Directory.Exists(pluginDirectoryToRemovePath))
                        {
                            mActionsStore.DeleteAction(action.Guid);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error while trying to remove plugin directory {0}", pluginDirectoryToRemovePath);
                    }
                }
            }

            PluginInstaller.UpdatePlugins(config, mUpdatesDownloadDirectoryPath, mPluginsDirectoryPath);
            PluginInstaller.InstallPlugins(config, mPluginsDownloadDirectoryPath, mPluginsDirectoryPath);
        }
    }
}
