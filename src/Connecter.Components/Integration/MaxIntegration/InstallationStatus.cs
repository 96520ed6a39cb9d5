/*
 * Public status of an installation: valid, corrupted, or not installed.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
  public enum InstallationStatus
  {
    Valid,
    Corrupted,
    NotInstalled,
  }
}
