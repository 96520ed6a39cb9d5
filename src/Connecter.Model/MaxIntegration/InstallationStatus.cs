/*
 * Public three-state status: valid, corrupted, or not installed at all.
 */
namespace Connecter.Model.MaxIntegration
{
    public enum InstallationStatus
    {
        Valid,
        Corrupted,
        NotInstalled
    }
}
