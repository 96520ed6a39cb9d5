/*
 * Outcome of starting an app process; None is the zero default.
 */
namespace Connecter.Components.Integration
{
  internal enum StartAppProcessStatus
  {
    None,
    Success,
    UnexpectedError,
    ExecutableNotFound,
    InstallationsNotAvailable,
  }
}
