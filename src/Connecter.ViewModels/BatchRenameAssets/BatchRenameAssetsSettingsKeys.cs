/*
 * Two ushort keys, 1 and 2, for window settings and tool settings.
 */
namespace Connecter.ViewModels.BatchRenameAssets
{
  internal static class BatchRenameAssetsSettingsKeys
  {
    public const ushort WindowSettings = 1;
    public const ushort ToolSettings = 2;
  }
}
