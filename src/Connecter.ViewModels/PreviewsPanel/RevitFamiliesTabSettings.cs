/*
 * Revit families tab thumbnails are bounded between 102 and 256 wide, start at 170, and load after
 * 0.5 s.
 */
namespace Connecter.ViewModels.PreviewsPanel
{
  internal static class RevitFamiliesTabSettings
  {
    public const double LoadingDelayInSeconds = 0.5;
    public const double MinThumbWith = 102;
    public const double MaxThumbWidth = 256;
    public const double InitialThumbWidth = 170;
  }
}
