/*
 * Two modes for loading item previews, with or without loading metadata alone.
 */
namespace Connecter.ViewModels.Gallery
{
  internal enum ItemPreviewsLoaderOptions
  {
    LoadPreviewAndMetadata,
    LoadMetaOnlyIfPreviewIsNotLoaded,
  }
}
