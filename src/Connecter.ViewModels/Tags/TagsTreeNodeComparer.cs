/*
 * Orders tag tree nodes by name, ascending or descending, or by ordering priority, according to
 * the current-state service's sort mode.
 */
using System.Collections;
using Connecter.Model;

namespace Connecter.ViewModels.Tags
{
	internal class TagsTreeNodeComparer : IComparer
	{
		public TagsTreeNodeComparer(ICurrentStateService currentStateService)
		{
			mCurrentStateService = currentStateService;
		}

		public int Compare(object x, object y)
		{
			// Both arguments must be TagTreeNodeViewModel instances, or the cast throws.
			var tagx = (TagTreeNodeViewModel)x;
			var tagy = (TagTreeNodeViewModel)y;

			// The sort mode is read again on every comparison, so the service's current mode
			// applies to each sort.
			if (mCurrentStateService.TagsSortMode == TagsSortMode.ByNameAscending)
			{
				return NaturalSortOrder.StrCmpLogicalW(tagx.WrappedObject.Name, tagy.WrappedObject.Name);
			}

			if (mCurrentStateService.TagsSortMode == TagsSortMode.ByNameDescending)
			{
				// Descending order is obtained by swapping the arguments instead of negating the
				// result.
				return NaturalSortOrder.StrCmpLogicalW(tagy.WrappedObject.Name, tagx.WrappedObject.Name);
			}

			// Any mode other than the two name modes falls through to this case: lower ordering
			// priority sorts first, and equal priorities return 0.
			return tagx.WrappedObject.OrderingPriority > tagy.WrappedObject.OrderingPriority
				? 1
				: tagx.WrappedObject.OrderingPriority == tagy.WrappedObject.OrderingPriority ? 0 : -1;
		}

		// Instance variables
		private readonly ICurrentStateService mCurrentStateService;
	}
}
