/*
 * Holds a single ushort key, 2, for the viewer's settings.
 */
namespace Connecter.ViewModels.ImageDifferencesViewer
{
  internal static class ImageDifferencesViewerSettingsKeys
  {
    public const ushort ImageDifferencesViewerSettings = 2;
  }
}
