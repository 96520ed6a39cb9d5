namespace Connecter.ViewModels.PreviewsPanel
{
  /// <summary>
  /// Specifies the keys for the various parts of the tool settings.
  /// </summary>
  public static class MaterialsTabDataBufferKeys
  {
    /// <summary>
    /// Data buffer key for material copy and move data.
    /// </summary>
    public const string CopyMoveData = "MaterialsTabDataBufferKeysCopyMoveData";
  }
}
