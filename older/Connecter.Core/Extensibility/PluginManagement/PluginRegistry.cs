/*
 * Holds the plugin list deserialized from the downloaded registry JSON.
 */
namespace Connecter.Extensibility.PluginManagement
{
    internal class PluginRegistry
    {
        public PluginRegistryEntry[] Plugins { get; set; }
    }
}
