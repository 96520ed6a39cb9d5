namespace Connecter.Extensibility.PluginManagement
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using Newtonsoft.Json;

    internal static class PluginDownloader
    {
        /// <summary>
        /// Base address for both the registry file and the per-plugin archives.
        /// </summary>
        private const string PluginsUrl = "https://plugin-registry.example/plugins";

        /// <summary>
        /// Downloads <see cref="PluginRegistryEntry"/> for plugin with a given name. Returns <code>null</code> if no plugin with given name
        /// was found.
        /// </summary>
        /// <param name="client"> webclient </param>
        /// <param name="pluginName">name of plugin to download</param>
        /// <returns>plugin registry entry</returns>
        public static PluginRegistryEntry DownloadPluginRegistryEntry(WebClient client, string pluginName)
        {
            // Fetches the whole registry on every call, then matches names exactly and
            // case-sensitively. Returns null when nothing matches.
            var registry = DownloadPluginRegistry(client);
            return registry.Plugins.FirstOrDefault(p => string.Equals(p.Name, pluginName));
        }

        /// <summary>
        /// Downloads plugin registry
        /// </summary>
        /// <param name="client">WebClient to be used to preform the download operation</param>
        /// <returns>newly created instance of <see cref="PluginRegistry"/></returns>
        public static PluginRegistry DownloadPluginRegistry(WebClient client)
        {
            var registryUrl = String.Format("{0}/plugin_registry.json", PluginsUrl);
            // The body is decoded as UTF-8 whatever encoding the response declares.
            var json = client.DownloadData(registryUrl);
            var jsonContent = Encoding.UTF8.GetString(json);
            return JsonConvert.DeserializeObject<PluginRegistry>(jsonContent);
        }

        /// <summary>
        /// Downloads plugin to the given target directory using a given 
        /// WebClient. Returns full path to downloaded file.
        /// </summary>
        /// <param name="client">WebClient to be used to preform the download operation</param>    		
        /// <param name="registryEntry">plugin registry entry</param>
        /// <param name="downloadDirectoryPath">Path to the downloaded plugin target directory</param>
        /// <returns>full path to downloaded plugin</returns>
        public static string DownloadPlugin(WebClient client, PluginRegistryEntry registryEntry, string downloadDirectoryPath)
        {
            var pluginZipFileName = String.Format("{0}.zip", registryEntry.Name);
            // For a plugin named Foo this fetches PluginsUrl/Foo/Foo.zip and saves it as Foo.zip
            // in the target directory.
            var url = String.Format("{0}/{1}/{2}", PluginsUrl, registryEntry.Name, pluginZipFileName);
            var pluginZipFileFullPath = Path.Combine(downloadDirectoryPath, pluginZipFileName);
            // An existing file with the same name is overwritten.
            client.DownloadFile(url, pluginZipFileFullPath);
            return pluginZipFileFullPath;
        }
    }
}
