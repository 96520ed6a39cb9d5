/*
 * Holds a manifest's Version string and turns it into a PluginManifest through
 * VersionInfo.FromString.
 */
namespace Connecter.Components.Integration
{
	internal class PluginManifestData
	{
		public string Version { get; set; }

		public PluginManifest ToManifest()
		{
			return new PluginManifest(VersionInfo.FromString(Version));
		}
	}
}
