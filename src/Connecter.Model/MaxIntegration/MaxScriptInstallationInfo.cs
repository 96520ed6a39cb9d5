/*
 * Immutable pair of a script manifest and its installation status; Manifest is null unless the
 * status is Valid.
 */
namespace Connecter.Model.MaxIntegration
{
	internal class MaxScriptInstallationInfo
	{
		public ScriptManifest Manifest { get; private set; }
		public InstallationStatus Status { get; private set; }

		public MaxScriptInstallationInfo(ScriptManifest manifest, InstallationStatus status)
		{
			Manifest = manifest;
			Status = status;
		}
	}
}
