/*
 * Result of loading a bitmap source: Success, NotLoaded or FilePathIsEmpty.
 */
namespace Connecter.Model
{
  public enum ImageComparerLoadingBitmapSourceStatus
  {
    Success,
    NotLoaded,
    FilePathIsEmpty,
  }
}
