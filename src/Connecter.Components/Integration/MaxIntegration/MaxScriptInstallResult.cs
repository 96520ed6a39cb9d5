/*
 * Results for a script install and for a package install, the latter adding CorruptedPackage.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
	public enum MaxScriptInstallResult
	{
		Successful,
		Failed
	}

	public enum MaxScriptPackageInsallResult
	{
		Successful,
		Failed,
		CorruptedPackage
	}
}
