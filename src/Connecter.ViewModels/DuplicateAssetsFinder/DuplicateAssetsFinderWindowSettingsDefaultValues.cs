namespace Connecter.ViewModels.DuplicateAssetsFinder
{
  /// <summary>
  /// Specifies the default values for the design settings of the window of theDuplicate finder tool.
  /// </summary>
  public static class DuplicateAssetsFinderWindowSettingsDefaultValues
  {
    /// <summary>
    /// Minimum window size in pixels; the grid column minimums below are in device-independent
    /// units.
    /// </summary>
    public const int WindowMinWidth = 1507;
    public const int WindowMinHeight = 540;
    /// <summary>
    /// Minimum widths of the result grid columns.
    /// </summary>
    public const double FileNameCellMinWidth = 150;
    public const double PreviewThumbnailCellMinWidth = 180;

    public const double ExtensionCellMinWidth = 100;
    public const double TypeCellMinWidth = 100;
    public const double PathCellMinWidth = 150;
    public const double SizeCellMinWidth = 100;
    public const double ImageWidthCellMinWidth = 120;
    public const double ImageHeightCellMinWidth = 120;
    public const double CreatedCellMinWidth = 150;
    public const double ModifiedCellMinWidth = 150;
    public const double ContentCellMinWidth = 100;
  }
}
