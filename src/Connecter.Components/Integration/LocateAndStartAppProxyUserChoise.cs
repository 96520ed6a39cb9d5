/*
 * User's choice when locating and starting an app proxy; None comes first, so it is the default.
 */
namespace Connecter.Components.Integration
{
  internal enum LocateAndStartAppProxyUserChoise
  {
    None,
    Cancelled,
    StopCurrentInstance,
    StartNewInstance,
  }
}
