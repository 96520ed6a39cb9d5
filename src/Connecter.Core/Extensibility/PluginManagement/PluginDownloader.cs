/*
 * Fetches the plugin registry and plugin archives from a fixed web location through a WebClient
 * supplied by the caller. The registry is a JSON file that is downloaded as bytes, decoded as
 * UTF-8 and deserialized into PluginRegistry. The name in each of its entries is used to build
 * that plugin's archive URL.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Connecter.Extensibility.PluginManagement
{
    internal static class PluginDownloader
    {
        private const string PluginsUrl = "https://addon-registry.example/plugins";

        public static PluginRegistryEntry DownloadPluginRegistryEntry(WebClient client, string pluginName)
        {
            var registry = DownloadPluginRegistry(client);
            // The name match is exact and case-sensitive, and the method returns null when no
            // entry matches.
            return registry.Plugins.FirstOrDefault(p => string.Equals(p.Name, pluginName));
        }

        public static PluginRegistry DownloadPluginRegistry(WebClient client)
        {
            string json4RegistryUrl = String.Format("{0}/plugin_registry.json", PluginsUrl);
            byte[] data = client.DownloadData(json4RegistryUrl);
            string resultString = Encoding.UTF8.GetString(data);
            return JsonConvert.DeserializeObject<PluginRegistry>(resultString);
        }

        public static string DownloadPlugin(WebClient client, PluginRegistryEntry registryEntry, string downloadDirectoryPath)
        {
            string pluginZipFileName = String.Format("{0}.zip", registryEntry.Name);
            // Example: an entry named Foo gives the URL PluginsUrl/Foo/Foo.zip and the local file
            // Foo.zip in the download directory.
            string pluginZipDownloadLocation = String.Format("{0}/{1}/{2}", PluginsUrl, registryEntry.Name, pluginZipFileName);
            string downloadedFilePath = Path.Combine(downloadDirectoryPath, pluginZipFileName);

            client.DownloadFile(pluginZipDownloadLocation, downloadedFilePath);

            return downloadedFilePath;
        }
    }

    /// <summary>
    /// Shape of the registry JSON: a single array of plugin entries.
    /// </summary>
    internal class PluginRegistry
    {
        public PluginRegistryEntry[] Plugins
        {
            get;
            set;
        }
    }

    internal class PluginRegistryEntry
    {
        public string Name
        {
            get;
            set;
        }

        public string Guid
        {
            get;
            set;
        }

        public string Version
        {
            get;
            set;
        }

        public string TargetSdkVersion
        {
            get;
            set;
        }
    }
}
