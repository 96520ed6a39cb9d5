namespace Connecter.Extensibility.PluginManagement
{
    using System;
    using System.IO;

    /// <summary>
    /// A plugin manifest together with its enabled state and the manifest path that the assembly
    /// path is resolved against.
    /// </summary>
    internal class PluginEntry : PluginManifest
    {
        /// <summary>
        /// Creates new instance of <see cref="PluginEntry"/> from <see cref="PluginManifest"/>
        /// </summary>
        /// <param name="manifest">instance of <see cref="PluginManifest"/> to create entry instance from</param>
        /// <param name="manifestPath">manifest path</param>
        /// <param name="isEnabled">Determines whether plugin is enabled</param>
        /// <returns>newly created instance</returns>
        public static PluginEntry FromManifest(PluginManifest manifest, string manifestPath, bool isEnabled)
        {
            var entry = new PluginEntry();
            entry.IsEnabled = isEnabled;
            // Must be set before UpdateFrom, which resolves the assembly path from this manifest's
            // directory.
            entry.AssemblyManifestPath = manifestPath;
            entry.UpdateFrom(manifest);
            return entry;
        }

        /// <summary>
        /// Gets or sets whether the plugin is enabled
        /// </summary>
        public bool IsEnabled { get; set; }
        
        /// <summary>
        /// Gets or sets manifest path
        /// </summary>
        public string AssemblyManifestPath { get; set; }

        /// <summary>
        /// Gets assembly full path calculated from given plugins directory path and relative assembly path.
        /// </summary>
        /// <param name="pluginsDirectoryPath">path to plugins directory</param>
        /// <returns>full path to plugins assembly</returns>
        public string GetAssemblyFullPath(string pluginsDirectoryPath)
        {
            return Connecter.IO.PathUtil.Combine(pluginsDirectoryPath, AssemblyPath);
        }

        /// <summary>
        /// Gets plugins assembly manifest path.
        /// </summary>
        /// <param name="pluginsDirectoryPath">path to plugins directory</param>
        /// <returns>full path to plugins assembly manifest</returns>
        public string GetAssemblyManifestFullPath(string pluginsDirectoryPath)
        {
            return Connecter.IO.PathUtil.Combine(pluginsDirectoryPath, AssemblyManifestPath);
        }

        /// <summary>
        /// Updates entry from plugin manifest.
        /// </summary>
        /// <param name="manifest">plugin manifest to update from</param>
        public void UpdateFrom(PluginManifest manifest)
        {
            // A null manifest path makes Path.Combine below throw. A bare file name gives an empty
            // directory and leaves the assembly path as given.
            var manifestDirectory = Path.GetDirectoryName(AssemblyManifestPath);

            // IsEnabled and AssemblyManifestPath are kept. Only the manifest fields are copied.
            Name = manifest.Name;
            Guid = manifest.Guid;
            Version = manifest.Version;
            TargetSdkVersion = manifest.TargetSdkVersion;
            Author = manifest.Author;
            AuthorWebsite = manifest.AuthorWebsite;
            // E.g. manifest "Foo\foo.json" with assembly "bin\Foo.dll" gives "Foo\bin\Foo.dll".
            AssemblyPath = Path.Combine(manifestDirectory, manifest.AssemblyPath);
            Description = manifest.Description;
        }
    }
}
