/*
 * How items that already have previews are handled: cleared, kept, or skipped.
 */
namespace Connecter.Tools
{
  public enum ExistingPreviewsMode { RemoveExistingPreviews, KeepExistingPreviews, IgnoreItemsWithExistingPreviews }
}
