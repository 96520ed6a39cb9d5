/*
 * Defines three subset sources that remember a search, each able to say whether the application's
 * current state still shows that search. Each reports a fixed DynamicSubsetType. Each compares
 * ItemsMode and the search string from ICurrentStateService, plus the repository folder or the
 * selected tags where these apply.
 */
using Connecter.IO;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.BusinessObjects
{
    public class SearchInSelectedFolderDynamicSubsetSource : IDynamicSubsetSource
    {
        public DynamicSubsetType Type
	    {
		    get { return DynamicSubsetType.SearchInSelectedFolder; }
	    }

        public string SearchString { get; private set; }
        public DirectoryPath DirectoryPath { get; private set; }

        public SearchInSelectedFolderDynamicSubsetSource(string searchString, DirectoryPath directoryPath)
        {
            SearchString = searchString;
            DirectoryPath = directoryPath;
        }

        /// <summary>
        /// string.Equals here is ordinal and case-sensitive, so "Wood" does not match "wood", and a
        /// null SearchString matches only a null search. Checking SelectedRepository for null first
        /// lets &amp;&amp; stop before its DirectoryPath is read.
        /// </summary>
        public bool IsMatchingCurrentState(ICurrentStateService currentStateService)
        {
            return currentStateService.ItemsMode == ItemsSupplyMode.SearchInSelectedFolder
                && currentStateService.SelectedRepository != null
                && string.Equals(currentStateService.ItemsSearchString, SearchString)
                && currentStateService.SelectedRepository.DirectoryPath == DirectoryPath;
        }
    }

    public class SearchInAllTagsDynamicSubsetSource : IDynamicSubsetSource
    {
        public DynamicSubsetType Type
        {
            get { return DynamicSubsetType.SearchInAllTags; }
        }

        public string SearchString { get; private set; }

        public SearchInAllTagsDynamicSubsetSource(string searchString)
        {
            SearchString = searchString;
        }

        public bool IsMatchingCurrentState(ICurrentStateService currentStateService)
        {
            // Only the mode and the exact, case-sensitive search text are compared; there is no
            // folder or tag condition.
            return currentStateService.ItemsMode == ItemsSupplyMode.SearchInAllTags
                && string.Equals(currentStateService.ItemsSearchString, SearchString);
        }
    }

    public class SearchInSelectedTagsDynamicSubsetSource : IDynamicSubsetSource
    {
        public DynamicSubsetType Type
        {
            get { return DynamicSubsetType.SearchInSelectedTags; }
        }

        public string SearchString { get; private set; }
        /// <summary>
        /// Kept as passed. IsMatchingCurrentState enumerates it twice on every call, once for
        /// Count() and once for All().
        /// </summary>
        public IEnumerable<long> TagsIDs { get; private set; }

        public SearchInSelectedTagsDynamicSubsetSource(string searchString, IEnumerable<long> tagsIDs)
        {
            SearchString = searchString;
            TagsIDs = tagsIDs;
        }

        /// <summary>
        /// Matches when the selected tag set equals TagsIDs as a set: equal counts plus every ID
        /// present. The search text must also equal SearchString. Duplicate IDs in TagsIDs inflate Count(),
        /// so such a subset never matches.
        /// </summary>
        public bool IsMatchingCurrentState(ICurrentStateService currentStateService)
        {
            // Example: TagsIDs {3, 5} against a selection of 5 and 3 gives counts of 2 and 2, and
            // both IDs are found, so it matches. A selection of 3, 5 and 7 fails on count.
            return currentStateService.ItemsMode == ItemsSupplyMode.SearchInSelectedTags
                && string.Equals(currentStateService.ItemsSearchString, SearchString)
                && currentStateService.TagsSelection.SelectedTagsCount == TagsIDs.Count()
                && TagsIDs.All(tagID => currentStateService.TagsSelection.SelectedTags.Any(t => t.ID == tagID));
        }
    }
}
