/*
 * Holds the ushort settings key for the Blender plugin version.
 */
namespace Connecter.Components.Integration.Blender
{
  internal static class SettingsKeys
  {
    public const ushort PluginVersion = 3;
  }
}
