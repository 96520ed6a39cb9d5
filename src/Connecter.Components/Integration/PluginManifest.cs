/*
 * Pairs a plugin version with the constant manifest file name.
 */
namespace Connecter.Components.Integration
{
    internal class PluginManifest
    {
        public const string ManifestFileName = "manifest.json";

        public VersionInfo Version { get; private set; }

        public PluginManifest(VersionInfo version)
        {
            Version = version;
        }
    }
}
