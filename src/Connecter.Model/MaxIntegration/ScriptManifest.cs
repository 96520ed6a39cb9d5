/*
 * Holds the version of a max script; ScriptManifestSerializer reads and writes it.
 */
using Connecter;

namespace Connecter.Model.MaxIntegration
{
	internal class ScriptManifest
	{
		public VersionInfo Version { get; set; }

		public ScriptManifest() { }

		public ScriptManifest(VersionInfo version)
		{
			Version = version;
		}	
	}
}
