/*
 * Item filter that accepts every item; it holds no state, so one shared instance is exposed.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.ItemsFilters
{
    internal class AlwaysPassesFilter : IItemsFilter
    {
        public static readonly AlwaysPassesFilter Instance = new AlwaysPassesFilter();

        public bool PassesFilter(IBaseItem obj)
        {
            return true;
        }
    }
}
