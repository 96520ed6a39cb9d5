/*
 * Lifecycle of a full-size preview: NotLoaded, Loading, Loaded, Failed or Cancelled.
 */
namespace Connecter.ViewModels.PreviewsPanel.FullSizeTab
{
  internal enum FullSizePreviewState
  {
    NotLoaded,
    Loading,
    Loaded,
    Failed,
    Cancelled
  }
}
