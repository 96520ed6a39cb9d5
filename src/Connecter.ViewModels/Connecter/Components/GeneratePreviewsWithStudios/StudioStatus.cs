/*
 * Four states of a studio: Failed, Downloading, Downloaded and NotDownloaded.
 */
namespace Connecter.Components.GeneratePreviewsWithStudios
{
  internal enum StudioStatus
  {
    Failed,
    Downloading,
    Downloaded,
    NotDownloaded,
  }
}
