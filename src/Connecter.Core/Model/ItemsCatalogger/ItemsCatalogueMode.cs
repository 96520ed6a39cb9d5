/*
 * Chooses whether items are matched by a pattern or tagged from subfolders.
 */
namespace Connecter.Model.ItemsCatalogger
{
  public enum ItemsCatalogueMode { MatchByPattern, TagsFromSubfolders }
}
