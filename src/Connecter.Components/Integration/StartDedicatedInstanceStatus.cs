/*
 * Outcome of starting a dedicated instance; None is the zero default.
 */
namespace Connecter.Components.Integration
{
  internal enum StartDedicatedInstanceStatus
  {
    None,
    Successful,
    Cancelled,
    ApplicationNotFound,
  }
}
