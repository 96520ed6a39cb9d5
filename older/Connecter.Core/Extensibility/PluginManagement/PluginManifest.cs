namespace Connecter.Extensibility.PluginManagement
{
    using System.IO;
    using Newtonsoft.Json;

    /// <summary>
    /// Plugin metadata read from a manifest file.
    /// </summary>
    internal class PluginManifest
    {
        /// <summary>
        /// Loads plugin manifest from given file.
        /// </summary>
        /// <param name="fileFullPath">Full path to plugin manifest file.</param>
        /// <returns>instance of PluginManifest</returns>
        public static PluginManifest LoadFromFile(string fileFullPath)
        {
            // The content is normalized first, so unquoted string values and quoted booleans still
            // deserialize.
            var manifest = JsonConvert.DeserializeObject<PluginManifest>(JsonFileReader.GetJsonFileContent(fileFullPath));
            var filename = Path.GetFileNameWithoutExtension(fileFullPath);
            // The file name without its extension overrides any Name in the file, e.g. "Foo.json"
            // gives "Foo".
            manifest.Name = filename;
            // Rewrites the manifest file in place as indented JSON, so loading also normalizes the
            // file on disk.
            File.WriteAllText(fileFullPath, JsonConvert.SerializeObject(manifest, Formatting.Indented));
            return manifest;
        }

        /// <summary>
        /// Gets or sets plugin name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets plugin global unique identifier
        /// </summary>
        public string Guid { get; set; }

        /// <summary>
        /// Gets or sets plugin version
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets and id of Plugin SDK version the plugin was built for.
        /// </summary>
        public string TargetSdkVersion { get; set; }

        /// <summary>
        /// Gets or sets plugin author
        /// </summary>
        public string Author { get; set; }

        /// <summary>
        /// Gets or sets plugin author website
        /// </summary>
        public string AuthorWebsite { get; set; }

        /// <summary>
        /// Gets or sets path to plugin assembly
        /// </summary>
        public string AssemblyPath { get; set; }

        /// <summary>
        /// Gets or sets plugin description
        /// </summary>
        public string Description { get; set; }
    }
}
