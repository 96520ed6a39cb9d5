/*
 * One registry plugin, matched by Guid and compared by Version when finding updates.
 */
namespace Connecter.Extensibility.PluginManagement
{
    internal class PluginRegistryEntry
    {
        public string Name { get; set; }

        public string Guid { get; set; }

        public string Version { get; set; }

        public string TargetSdkVersion { get; set; }
    }
}
