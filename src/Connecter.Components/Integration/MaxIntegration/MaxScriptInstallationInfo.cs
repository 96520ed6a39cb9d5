/*
 * Pairs an installed script's manifest, which callers treat as possibly null, with its
 * installation status.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
	internal class MaxScriptInstallationInfo
	{
		public PluginManifest Manifest { get; private set; }

		public InstallationStatus Status { get; private set; }

		public MaxScriptInstallationInfo(PluginManifest manifest, InstallationStatus status)
		{
			Manifest = manifest;
			Status = status;
		}
	}
}
