/*
 * Holds distinct ushort settings keys for the Cinema 4D plugin installations, plugin version and
 * dedicated instance configuration.
 */
namespace Connecter.Components.Integration.Cinema4D
{
  internal static class SettingsKeys
  {
    public const ushort PluginInstallations = 2;
    public const ushort PluginVersion = 3;
    public const ushort DedicatedInstanceConfig = 4;
  }
}
