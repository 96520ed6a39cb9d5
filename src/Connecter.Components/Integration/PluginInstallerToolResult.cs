/*
 * Installer tool result; Canceled comes first, so it is the default value.
 */
namespace Connecter.Components.Integration
{
  internal enum PluginInstallerToolResult
  {
    Canceled,
    Successful,
  }
}
