/*
 * Extends a plugin manifest with the install state kept in the plugins config: whether the plugin
 * is enabled and where its manifest sits. FromManifest sets the manifest path before copying the
 * manifest, because UpdateFrom resolves the assembly path against the directory of that manifest.
 */
using System.IO;
using Connecter.IO;

namespace Connecter.Extensibility.PluginManagement
{
    internal class PluginEntry : PluginManifest
    {
        public static PluginEntry FromManifest(PluginManifest manifest, string manifestPath, bool isEnabled)
        {
            var pluginRegistryEntry = new PluginEntry();
            pluginRegistryEntry.IsEnabled = isEnabled;
            pluginRegistryEntry.AssemblyManifestPath = manifestPath;
            pluginRegistryEntry.UpdateFrom(manifest);

            return pluginRegistryEntry;
        }

        public bool IsEnabled
        {
            get;
            set;
        }

        public string AssemblyManifestPath
        {
            get;
            set;
        }

        public string GetAssemblyFullPath(string pluginsDirectoryPath)
        {
            return PathUtil.Combine(pluginsDirectoryPath, AssemblyPath);
        }

        public string GetAssemblyManifestFullPath(string pluginsDirectoryPath)
        {
            return PathUtil.Combine(pluginsDirectoryPath, AssemblyManifestPath);
        }

        public void UpdateFrom(PluginManifest manifest)
        {
            // A null AssemblyManifestPath yields a null directory, and the Path.Combine below then
            // throws, so the manifest path must be set first.
            string dir = System.IO.Path.GetDirectoryName(AssemblyManifestPath);

            Name = manifest.Name;
            Guid = manifest.Guid;
            Version = manifest.Version;
            TargetSdkVersion = manifest.TargetSdkVersion;
            Author = manifest.Author;
            AuthorWebsite = manifest.AuthorWebsite;
            // Example: a manifest path of Foo/Foo.manifest and a manifest AssemblyPath of Foo.dll
            // give Foo/Foo.dll.
            AssemblyPath = Path.Combine(dir, manifest.AssemblyPath);
            Description = manifest.Description;
        }
    }
}
