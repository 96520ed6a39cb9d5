/*
 * Captures and restores an items sorting manager's state, made up of the group-by-type flag and
 * the active sorter, identified by id and sort mode. GetState takes a snapshot; SetState writes
 * the flag back and then activates the saved sorter.
 */
using Connecter.Common;
using Connecter.Model;

namespace Connecter.Model
{
    public static class IItemsSortingManagerExtensions
    {
        public static ItemSortingState GetState(this IItemsSortingManager manager)
        {
            return new ItemSortingState(manager.GroupByType, manager.ActiveSorterState);
        }

        public static void SetState(this IItemsSortingManager manager, ItemSortingState state)
        {
            manager.GroupByType = state.GroupByType;
            // This passes the saved SorterState object itself; how the manager resolves its ID is
            // up to ActivateSorter.
            manager.ActivateSorter(state.ActiveSorterState);
        }
    }

    public class ItemSortingState
    {
        public bool GroupByType { get; set; }
        public SorterState ActiveSorterState { get; set; }

        public ItemSortingState(bool groupByType, SorterState activeSorterState)
        {
            GroupByType = groupByType;
            ActiveSorterState = activeSorterState;
        }
    }

    public class SorterState
    {
        public string ID { get; private set; }
        public SortMode SortMode { get; private set; }

        public SorterState(string id, SortMode sortMode)
        {
            ID = id;
            SortMode = sortMode;
        }
    }
}
