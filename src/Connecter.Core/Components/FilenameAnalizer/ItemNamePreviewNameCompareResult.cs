/*
 * Outcomes of comparing an item name with a preview name, and the required match levels.
 */
namespace Connecter.Components.FilenameAnalizer
{
	public enum ItemNamePreviewNameCompareResult
	{
		FullMatch,
		PartialMatch,
		NoMatch,
		NoPreviewName
	}

	public enum ItemNameToPreviewNameMatch
	{
		None,
		Always,
		Partial,
		Full,
		NoPreviewName
	}
}
