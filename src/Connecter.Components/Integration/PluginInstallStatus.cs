/*
 * Install outcome: Successful is the zero default, followed by two failure kinds.
 */
namespace Connecter.Components.Integration
{
  internal enum PluginInstallStatus
  {
    Successful,
    CannotAccessFiles,
    FailedWithUnexpectedError,
  }
}
