/*
 * Orders tag tree nodes by the sort mode read from the current state service on every comparison:
 * natural name order ascending or descending, and otherwise ordering priority ascending.
 */
using Connecter.Model;
using System.Collections;

namespace Connecter.ViewModels
{
	internal class TagsTreeNodeComparer : IComparer
    {
        private readonly ICurrentStateService mCurrentStateService;

        public TagsTreeNodeComparer(ICurrentStateService currentStateService)
        {
            mCurrentStateService = currentStateService;
        }

        public int Compare(object x, object y)
        {
            // Both casts throw if an item is not a TagTreeNodeViewModel.
            var node1 = (TagTreeNodeViewModel)x;
            var node2 = (TagTreeNodeViewModel)y;

            if (mCurrentStateService.TagsSortMode == TagsSortMode.ByNameAscending)
            {
                return NaturalSortOrder.StrCmpLogicalW(node1.WrappedObject.Name, node2.WrappedObject.Name);
            }
            else if (mCurrentStateService.TagsSortMode == TagsSortMode.ByNameDescending)
            {
                // Swapping the arguments reverses the natural name order.
                return NaturalSortOrder.StrCmpLogicalW(node2.WrappedObject.Name, node1.WrappedObject.Name);
            }
            else
            {
				return ComparePriority(node1.WrappedObject.OrderingPriority, node2.WrappedObject.OrderingPriority);
            }
        }
        
        /// <summary>
        /// Example: priorities 2.5 and 1 give 1, so the node with the lower priority sorts first;
        /// equal priorities give 0.
        /// </summary>
        private static int ComparePriority(double priority1, double priority2)
		{
			if (priority1 > priority2)
			{
				return 1;
			}
			else if (priority1 != priority2)
			{
				return -1;
			}
			else
			{
				return 0;
			}
        }    
    }
}
