/*
 * Orders repository tree nodes for a sorted view. In search mode it ranks by search relevance,
 * highest first, and ignores SortMode; otherwise SortMode selects a single comparison. Both name
 * sorts keep cloud folders above all other nodes, while the date sorts compare the repository's
 * created or modified dates, with each descending mode inverting the ascending result. An
 * unrecognised SortMode makes every pair compare equal.
 */
using System.Collections;

namespace Connecter.ViewModels
{
    internal class RepositoriesTreeNodeComparer : IComparer
    {
        /// <summary>
        /// Both properties are read on every Compare call, so changing them affects only
        /// comparisons made afterwards.
        /// </summary>
        internal bool IsInSearchMode { get; set; }
        internal RepositoriesSortMode SortMode { get; set; }
        
        public RepositoriesTreeNodeComparer()
        {
        }

        public int Compare(object x, object y)
        {
            if (IsInSearchMode)
            {
                return CompareSearchMode(x, y);
            }

            if (SortMode == RepositoriesSortMode.ByNameAscending)
{
    return CompareByNameAscenting(x, y);
}
if (SortMode == RepositoriesSortMode.ByNameDescending)
{
    // The cloud-first check runs before the inversion; inverting the whole ascending result would
    // move cloud folders to the bottom.
    var cloudOrder = CompareCloudFolderFirst(x, y);
    return cloudOrder != 0 ? cloudOrder : InvertResult(CompareByNameAscenting(x, y));
}
if (SortMode == RepositoriesSortMode.ByDateCreatedAscending)
{
    return CompareByDateCreatedAscending(x, y);
}
if (SortMode == RepositoriesSortMode.ByDateCreatedDescending)
{
    return InvertResult(CompareByDateCreatedAscending(x, y));
}
if (SortMode == RepositoriesSortMode.ByDateModifiedAscending)
{
    return CompareByDateModifiedAscending(x, y);
}
if (SortMode == RepositoriesSortMode.ByDateModifiedDecending)
{
    return InvertResult(CompareByDateModifiedAscending(x, y));
}

// A mode not listed leaves the items in whatever order the sort produces for equal keys.
return 0;
}

private int CompareSearchMode(object x, object y)
{
    // Nodes of any other type count as relevance 0 and sink below relevant ones.
    var xSearchRelevance = 0f;
    var xRepoListSvm = x as RepositoriesTreeNodeForListModeViewModel;
    if (xRepoListSvm != null)
    {
        xSearchRelevance = xRepoListSvm.SearchRelevance;
}
else
{
    var xRepoRootListSvm = x as RepositoriesTreeRootNodeForListModeViewModel;
    if (xRepoRootListSvm != null)
    {
        xSearchRelevance = xRepoRootListSvm.SearchRelevance;
    }
}

var ySearchRelevance = 0f;
var yRepoListSvm = y as RepositoriesTreeNodeForListModeViewModel;
if (yRepoListSvm != null)
{
    ySearchRelevance = yRepoListSvm.SearchRelevance;
}
else
{
    var yRepoRootListSvm = y as RepositoriesTreeRootNodeForListModeViewModel;
    if (yRepoRootListSvm != null)
    {
        ySearchRelevance = yRepoRootListSvm.SearchRelevance;
    }
}

// inverted because search  means relevance DESC
var difference = ySearchRelevance - xSearchRelevance;
// For example, x = 0.8 and y = 0.5 give a difference of -0.3, so the result is -1 and x comes
// first; a difference that DoubleUtil.IsZero treats as zero counts as a tie.
if (!sybelio.DoubleUtil.IsZero(difference))
{
    if (!(difference > 0))
    {
        return -1;
    }

    return 1;
}

return 0;
}

private int CompareByNameAscenting(object x, object y)
{
    var xtvmb = (RepositoriesTreeNodeViewModelBase)x;
    var ytvmb = (RepositoriesTreeNodeViewModelBase)y;
    // A cloud folder sorts before any other node; two cloud folders are ordered by name.
    var cloudOrder = CompareCloudFolderFirst(x, y);
    if (cloudOrder != 0)
    {
        return cloudOrder;
    }

    // Names are compared with the natural-order comparison, as in ZipEntriesComparer.
    return NaturalSortOrder.StrCmpLogicalW(xtvmb.WrappedObject.Name.Value, ytvmb.WrappedObject.Name.Value);
}

private int CompareCloudFolderFirst(object x, object y)
{
    var xCloud = ((RepositoriesTreeNodeViewModelBase)x).IsCloudFolder;
    var yCloud = ((RepositoriesTreeNodeViewModelBase)y).IsCloudFolder;
    if (xCloud == yCloud)
    {
        return 0;
    }

    // For example, x is a cloud folder and y is not: the result is -1, so x sorts first.
    return xCloud ? -1 : 1;
}

private int CompareByDateCreatedAscending(object x, object y)
{
    var xtvmb = (RepositoriesTreeNodeViewModelBase)x;
    var ytvmb = (RepositoriesTreeNodeViewModelBase)y;
    // Casting to the base type throws for any other node type.
    return xtvmb.Repository.DateCreated.CompareTo(ytvmb.Repository.DateCreated);
}

private int CompareByDateModifiedAscending(object x, object y)
{
    var xtvmb = (RepositoriesTreeNodeViewModelBase)x;
    var ytvmb = (RepositoriesTreeNodeViewModelBase)y;
    return xtvmb.Repository.DateModified.CompareTo(ytvmb.Repository.DateModified);
}

/// <summary>
/// Mapping to -1, 0 and 1 avoids negating int.MinValue, which would overflow.
/// </summary>
private int InvertResult(int value)
{
    if (value == 0)
    {
        return 0;
    }

    if (value < 0)
    {
        return 1;
    }

    return -1;
}
}
}
