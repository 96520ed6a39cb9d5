/*
 * Holds ushort Revit settings keys for the dedicated instance config, the plugin version and the
 * installations.
 */
namespace Connecter.Components.Integration.Revit
{
  internal static class RevitInstegrationSettingsKeys
  {
    public const ushort DedicatedInstanceConfig = 2;
    public const ushort PluginVersion = 3;
    public const ushort Installations = 4;
  }
}
