/*
 * Two outcome enums; the package variant adds a CorruptedPackage case beyond success and failure.
 */
namespace Connecter.Model.MaxIntegration
{
    public enum MaxScriptInstallResult { Successful, Failed }

    public enum MaxScriptPackageInsallResult { Successful, Failed, CorruptedPackage }
}
