/*
 * Holds the active sorter state, which ActivateSorter sets, and a settable group-by-type switch.
 */
namespace Connecter.Model
{
    public interface IItemsSortingManager
    {
        bool GroupByType { get; set; }
        SorterState ActiveSorterState { get; }

        void ActivateSorter(SorterState sorterState);
    }
}
