using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Connecter.Extensibility;
using Xunit;

namespace Connecter.Tests.Core
{
    /// <summary>
    /// The add-on installs the start applies: the add-ons config and folder, and the packages left
    /// to install.
    /// </summary>
    public class PluginManagerTests : IDisposable
    {
        private readonly string mDirectory = Path.Combine(Path.GetTempPath(), "PluginManager_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(mDirectory))
                Directory.Delete(mDirectory, true);
        }

        /// <summary>
        /// A package left to install for an add-on the config already lists replaces its files and
        /// its entry, so the config lists the add-on once.
        /// </summary>
        [Fact]
        public void A_start_with_a_pending_install_of_an_installed_add_on_keeps_one_entry_for_it()
        {
            var pluginsDirectory = Path.Combine(mDirectory, "plugins");
            var appData = Path.Combine(mDirectory, "appdata");
            Directory.CreateDirectory(Path.Combine(pluginsDirectory, "Lights"));
            const string manifest = "{\"Name\":\"Lights\",\"TargetSdkVersion\":\"0.3.0\",\"AssemblyPath\":\"Lights.dll\"}";
            File.WriteAllText(Path.Combine(pluginsDirectory, "Lights", "Lights.manifest"), manifest);
            File.WriteAllText(Path.Combine(pluginsDirectory, "Lights", "Lights.dll"), "old");
            File.WriteAllText(Path.Combine(pluginsDirectory, "plugins.config"),
                "{\"SdkVersion\":\"0.3.0\",\"Plugins\":[{\"Name\":\"Lights\",\"TargetSdkVersion\":\"0.3.0\",\"AssemblyPath\":\"Lights/Lights.dll\",\"AssemblyManifestPath\":\"Lights/Lights.manifest\",\"IsEnabled\":true}]}");

            PluginManager.Initialize(pluginsDirectory, appData);
            var installPath = Path.Combine(appData, "components_data", "PluginManager", "PendingInstalls", "Lights.zip");
            using (var archive = ZipFile.Open(installPath, ZipArchiveMode.Create))
            {
                foreach (var entry in new[] { new[] { "Lights.manifest", manifest }, new[] { "Lights.dll", "new" } })
                {
                    using (var writer = new StreamWriter(archive.CreateEntry(entry[0]).Open()))
                        writer.Write(entry[1]);
                }
            }

            PluginManager.GetPluginAssemblyPaths();
            Assert.Equal("new", File.ReadAllText(Path.Combine(pluginsDirectory, "Lights", "Lights.dll")));
            var config = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(pluginsDirectory, "plugins.config")));
            Assert.Equal(new[] { "Lights" }, config["Plugins"].Select(p => (string)p["Name"]));
        }
    }
}
