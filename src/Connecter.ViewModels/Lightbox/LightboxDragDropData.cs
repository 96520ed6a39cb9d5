/*
 * Holds the drag format string used for lightbox thumbnails.
 */
namespace Connecter.ViewModels.Lightbox
{
  internal static class LightboxDragDropData
  {
    public const string LightboxThumbnailDragFormat = "Lightbox.Thumbnails.DragFormat";
  }
}
