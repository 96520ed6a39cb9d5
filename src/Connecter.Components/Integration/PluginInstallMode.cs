/*
 * Plugin install mode: Auto, the zero default, or Manual.
 */
namespace Connecter.Components.Integration
{
  internal enum PluginInstallMode
  {
    Auto,
    Manual,
  }
}
