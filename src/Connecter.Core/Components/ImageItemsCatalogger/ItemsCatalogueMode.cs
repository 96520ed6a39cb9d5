/*
 * The two catalogue modes: matching by pattern or taking tags from subfolders.
 */
namespace Connecter.Components.ImageItemsCatalogger
{
	public enum ItemsCatalogueMode
	{
		MatchByPattern,
		TagsFromSubfolders
	}
}
