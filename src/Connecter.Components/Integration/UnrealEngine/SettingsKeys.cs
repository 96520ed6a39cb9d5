/*
 * Holds ushort Unreal Engine settings keys for the version, package manifest and plugin
 * installations, numbered zero to two.
 */
namespace Connecter.Components.Integration.UnrealEngine
{
  internal static class SettingsKeys
  {
    public const ushort Version = 0;
    public const ushort PackageManifest = 1;
    public const ushort PluginInstallations = 2;
  }
}
