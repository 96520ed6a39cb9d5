/*
 * Outcomes of a Max script install; None is the zero default.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
  internal enum InstallScriptResult
  {
    None,
    Failed,
    Updated,
    Initialized,
    AlreadyUpToDate
  }
}
