/*
 * How an install failure is handled: doing nothing, or asking the user to install manually.
 */
namespace Connecter.Components.Integration
{
  internal enum PluginInstallFailureMode
  {
    None,
    AskUserToIstallManually,
  }
}
