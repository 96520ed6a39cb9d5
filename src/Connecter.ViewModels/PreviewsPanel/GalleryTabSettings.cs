/*
 * Gallery tab limits: at most 50 assets and at least 2 previews.
 */
namespace Connecter.ViewModels.PreviewsPanel
{
  internal static class GalleryTabSettings
  {
    public const int MaxAssetsToShow = 50;
    public const int MinPreviewsToShow = 2;
  }
}
