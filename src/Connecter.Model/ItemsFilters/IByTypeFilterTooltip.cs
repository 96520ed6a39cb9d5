/*
 * Tooltip contract extending ITooltip: it can be reset, shown for a filter ID, or process an items
 * container asynchronously with cancellation.
 */
using Connecter.Tooltips;
using System.Threading.Tasks;

namespace Connecter.Model.ItemsFilters
{
    internal interface IByTypeFilterTooltip : ITooltip
    {
        void Reset();

        void Show(string filterID);

        Task<ByTypeFilterTooltipProcessResult> ProcessAsync(IItemsContainer itemsContainer, System.Threading.CancellationToken cancellation);
    }
}
