using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Connecter.Extensibility;
using Connecter.Model;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.App
{
    /// <summary>
    /// What the start (App.OnStartup) runs on a fresh machine, over folders the test makes and
    /// leaves empty, in the start's order. Parts are read from a catalog of their own type only
    /// (no part is created, no WPF type touched).
    /// </summary>
    public class StartAuditTests : IDisposable
    {
        private readonly string mDirectory = Path.Combine(Path.GetTempPath(), "StartAudit_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(mDirectory))
                Directory.Delete(mDirectory, true);
        }

        /// <summary>
        /// No app configuration, no add-on, no settings file: the start finds no stored workspace
        /// type (so it falls back by the managers' priorities), no add-on assembly, and a settings
        /// file without the analytics answer, so the analytics question (one of the startup
        /// actions composition hands the start) is asked.
        /// </summary>
        [Fact]
        public void A_first_start_over_empty_folders_finds_nothing_stored_and_asks_the_analytics_question()
        {
            var folders = new StartFolders(AppDomain.CurrentDomain.BaseDirectory, Path.Combine(mDirectory, "appdata"), Path.Combine(mDirectory, "documents"));
            Directory.CreateDirectory(folders.ApplicationDataDirectory);

            ApplicationConfiguration.Initialize(folders.ApplicationDataDirectory);
            Assert.Equal(WorkspaceType.Unknown, ApplicationConfiguration.GetActiveWorkspaceType());

            PluginManager.Initialize(folders.PluginsDataDirectory, folders.ApplicationDataDirectory);
            Assert.Empty(PluginManager.GetPluginAssemblyPaths());
            Assert.True(File.Exists(Path.Combine(folders.PluginsDataDirectory, "plugins.config")));

            var settings = new SettingsManager(null, new ApplicationSettingsProvider(new FileSystem()));
            settings.Initialize(folders.ApplicationDataDirectory, folders.DefaultUserDataDirectory, folders.PluginsDataDirectory, folders.LogsDirectory, folders.LibDirectory);
            Assert.False(settings.SettingExists(SettingsKeys.AllowAnalytics));
            Assert.False(settings.AllowAnalytics);

            var part = new TypeCatalog(typeof(Connecter.ViewModels.AskForAnalyticsStartupAction)).Parts.Single();
            Assert.Contains(part.ExportDefinitions, e => e.ContractName == AttributedModelServices.GetContractName(typeof(IStartupAction)));
        }

        /// <summary>
        /// An app configuration file that holds only JSON null counts as no stored workspace type.
        /// </summary>
        [Fact]
        public void A_start_over_an_app_configuration_holding_only_null_finds_no_stored_workspace_type()
        {
            var appData = Path.Combine(mDirectory, "appdata");
            Directory.CreateDirectory(appData);
            File.WriteAllText(Path.Combine(appData, "appconfig.json"), "null");

            ApplicationConfiguration.Initialize(appData);
            Assert.Equal(WorkspaceType.Unknown, ApplicationConfiguration.GetActiveWorkspaceType());
        }

        /// <summary>
        /// A pending update of an add-on whose folder holds a file besides the manifest and the
        /// assembly overwrites that file and keeps the add-on.
        /// </summary>
        [Fact]
        public void A_start_with_a_pending_update_over_an_add_on_folder_holding_a_readme_keeps_the_add_on()
        {
            var folders = new StartFolders(AppDomain.CurrentDomain.BaseDirectory, Path.Combine(mDirectory, "appdata"), Path.Combine(mDirectory, "documents"));
            var pluginDirectory = Path.Combine(folders.PluginsDataDirectory, "Lights");
            Directory.CreateDirectory(pluginDirectory);
            File.WriteAllText(Path.Combine(pluginDirectory, "readme.txt"), "old");
            InstallLightsAndLeaveAPackage(folders, "PendingUpdates", new[] { "readme.txt", "new" });

            Assert.Single(PluginManager.GetPluginAssemblyPaths());
            Assert.Equal("new", File.ReadAllText(Path.Combine(pluginDirectory, "Lights.dll")));
        }

        /// <summary>
        /// A package left to install for an add-on the config already lists replaces its files and
        /// its entry, so the config lists the add-on once.
        /// </summary>
        [Fact]
        public void A_start_with_a_pending_install_of_an_installed_add_on_keeps_one_entry_for_it()
        {
            var folders = new StartFolders(AppDomain.CurrentDomain.BaseDirectory, Path.Combine(mDirectory, "appdata"), Path.Combine(mDirectory, "documents"));
            InstallLightsAndLeaveAPackage(folders, "PendingInstalls");

            PluginManager.GetPluginAssemblyPaths();
            Assert.Equal("new", File.ReadAllText(Path.Combine(folders.PluginsDataDirectory, "Lights", "Lights.dll")));
            var config = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(folders.PluginsDataDirectory, "plugins.config")));
            Assert.Equal(new[] { "Lights" }, config["Plugins"].Select(p => (string)p["Name"]));
        }

        /// <summary>
        /// Installs the add-on Lights (its manifest and an "old" assembly) and lists it in the plugins
        /// config, initializes the plugin manager, then leaves a package of Lights (the given entries,
        /// its manifest and a "new" assembly) in the plugin manager's pending folder of that name.
        /// </summary>
        private static void InstallLightsAndLeaveAPackage(StartFolders folders, string pendingFolderName, params string[][] entries)
        {
            var pluginDirectory = Path.Combine(folders.PluginsDataDirectory, "Lights");
            Directory.CreateDirectory(pluginDirectory);
            const string manifest = "{\"Name\":\"Lights\",\"TargetSdkVersion\":\"0.3.0\",\"AssemblyPath\":\"Lights.dll\"}";
            File.WriteAllText(Path.Combine(pluginDirectory, "Lights.manifest"), manifest);
            File.WriteAllText(Path.Combine(pluginDirectory, "Lights.dll"), "old");
            File.WriteAllText(Path.Combine(folders.PluginsDataDirectory, "plugins.config"),
                "{\"SdkVersion\":\"0.3.0\",\"Plugins\":[{\"Name\":\"Lights\",\"TargetSdkVersion\":\"0.3.0\",\"AssemblyPath\":\"Lights/Lights.dll\",\"AssemblyManifestPath\":\"Lights/Lights.manifest\",\"IsEnabled\":true}]}");

            PluginManager.Initialize(folders.PluginsDataDirectory, folders.ApplicationDataDirectory);
            var packagePath = Path.Combine(folders.ApplicationDataDirectory, "components_data", "PluginManager", pendingFolderName, "Lights.zip");
            using (var archive = ZipFile.Open(packagePath, ZipArchiveMode.Create))
            {
                foreach (var entry in entries.Concat(new[] { new[] { "Lights.manifest", manifest }, new[] { "Lights.dll", "new" } }))
                {
                    using (var writer = new StreamWriter(archive.CreateEntry(entry[0]).Open()))
                        writer.Write(entry[1]);
                }
            }
        }

        /// <summary>
        /// A plugins config that cannot be read (here cut short) is not replaced by an empty one.
        /// </summary>
        [Fact]
        public void A_start_over_an_unreadable_plugins_config_leaves_the_file_as_it_was()
        {
            var folders = new StartFolders(AppDomain.CurrentDomain.BaseDirectory, Path.Combine(mDirectory, "appdata"), Path.Combine(mDirectory, "documents"));
            Directory.CreateDirectory(folders.PluginsDataDirectory);
            var configPath = Path.Combine(folders.PluginsDataDirectory, "plugins.config");
            const string truncated = "{\"SdkVersion\":\"0.3.0\",\"Plugins\":[{\"Name\":\"Lights\"";
            File.WriteAllText(configPath, truncated);

            PluginManager.Initialize(folders.PluginsDataDirectory, folders.ApplicationDataDirectory);
            Assert.Empty(PluginManager.GetPluginAssemblyPaths());
            Assert.Equal(truncated, File.ReadAllText(configPath));
        }
    }
}
