/*
 * Default MEF window size of 1249 by 540 as ints, and minimum column widths as doubles, from 90
 * for type and status up to 280 for found-in.
 */
namespace Connecter.ViewModels.ManageExternalFiles
{
  public static class MEFWindowSettingsDefaultValues
  {
    public const int WindowWidth = 1249;
    public const int WindowHeight = 540;
    public const double FileNameCellMinWidth = 220;
    public const double PreviewThumbnaiCelllMinWidth = 170;
    public const double TypeCellMinWidth = 90;
    public const double FileStatusCellMinWidth = 90;
    public const double PathCellMinWidth = 250;
    public const double PathStatusCellMinWidth = 110;
    public const double FoundInCellMinWidth = 280;
  }
}
