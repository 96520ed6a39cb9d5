/*
 * External files tab limits: up to 50 assets, a 0.5 s loading delay and a 2 s refresh delay.
 */
namespace Connecter.ViewModels.PreviewsPanel
{
  internal static class ExternalFilesTabSettings
  {
    public const int MaxAssetsToShow = 50;
    public const double LoadingDelayInSeconds = 0.5;
    public const double IntervalToDelayRefreshInSeconds = 2;
  }
}
