/*
 * Lifecycle states of a proxy; Running is the zero default.
 */
namespace Connecter.Components.Integration
{
  internal enum ProxyStatus
  {
    Running,
    Starting,
    Restarting,
    Errored,
    Stopped
  }
}
