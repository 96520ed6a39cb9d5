/*
 * Describes a dynamic subset defined by a search across all folders.
 */
namespace Connecter.Model.BusinessObjects
{
  public class SearchInAllFoldersDynamicSubsetSource : IDynamicSubsetSource
  {
    public DynamicSubsetType Type { get { return DynamicSubsetType.SearchInAllFolders; } }
    public string SearchString { get; private set; }

    public SearchInAllFoldersDynamicSubsetSource (string searchString)
    {
      SearchString = searchString;
    }

    /// <summary>
    /// Matches only in search-in-all-folders mode with an identical search string; the comparison
    /// is ordinal and case-sensitive.
    /// </summary>
    public bool IsMatchingCurrentState(ICurrentStateService currentStateService)
    {
      return
        currentStateService.ItemsMode == ItemsSupplyMode.SearchInAllFolders &&
        string.Equals(currentStateService.ItemsSearchString, SearchString);
    }
  }
}
