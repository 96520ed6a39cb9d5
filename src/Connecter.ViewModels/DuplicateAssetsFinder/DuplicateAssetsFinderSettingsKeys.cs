namespace Connecter.ViewModels.DuplicateAssetsFinder
{
  /// <summary>
  /// Specifies the keys for the various parts of the tool settings.
  /// </summary>
  internal static class DuplicateAssetsFinderSettingsKeys
  {
    /// <summary>
    /// Specifies the key for the window settings.
    /// </summary>
    public const ushort WindowSettings = 1;

    /// <summary>
    /// Stores the key for the tool settings.
    /// </summary>
    public const ushort Settings = 2;
  }
}
