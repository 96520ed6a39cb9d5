using System.Collections.Generic;
using System.Linq;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    /// <summary>
    /// Wraps items found by a supply action as supply results (weight 0) for its items container.
    /// </summary>
    public static class ItemSupplyResultsExtensions
    {
        /// <summary>
        /// Materialized, because callers clear the batch they pass in right after adding the results.
        /// </summary>
        public static List<ItemSupplyResult> CreateSupplyResults(this IEnumerable<IBaseItem> items)
        {
            return items.Select(item => new ItemSupplyResult(item)).ToList();
        }
    }
}
