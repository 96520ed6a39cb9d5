/*
 * Helpers that work over plugin filter groups and the filters manager: saving filter states,
 * restoring them, building filter groups and resetting every filter. The manager overloads
 * delegate to the group-sequence versions through the manager's ItemsFilters property.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public static class IItemsFiltersExtensions
    {
        /// <summary>
        /// Flattens the filters of all groups, keeps only the savable ones and snapshots each into
        /// an ItemsFilterState. ToArray fixes the states at call time, and an empty input gives an
        /// empty array.
        /// </summary>
        public static IEnumerable<ItemsFilterState> GetStates(this IEnumerable<IItemsFiltersPluginGroup> groups)
        {
            return groups.SelectMany(fg => fg.AllFilters)
                .Where(f => f.IsSavable)
                .Select(f => ItemsFilterState.Create(f)).ToArray();
        }

        /// <summary>
        /// Passes the same full state collection to every group in turn.
        /// </summary>
        public static void SetStates(this IEnumerable<IItemsFiltersPluginGroup> groups, IEnumerable<ItemsFilterState> states)
        {
            foreach (var group in groups)
            {
                group.SetFilterStates(states);
            }
        }

        /// <summary>
        /// Builds one new filter group per plugin group, keeping the input order. An empty input
        /// gives an empty list.
        /// </summary>
        public static IReadOnlyList<IItemsFilterGroup> GetFilters(this IEnumerable<IItemsFiltersPluginGroup> groups)
        {
            var result = new List<IItemsFilterGroup>();

            foreach (var group in groups)
            {
                result.Add(group.CreateFilterGroup());
            }

            return result;
        }

        public static void ResetAllFilters(this IItemsFiltersPluginGroup group)
        {
            foreach (var filter in group.AllFilters)
            {
                filter.Reset();
            }
        }

        /// <summary>
        /// Resets every filter of every group, one group at a time, through the single-group
        /// overload.
        /// </summary>
        public static void ResetAllFilters(this IEnumerable<IItemsFiltersPluginGroup> groups)
        {
            foreach (var group in groups)
            {
                ResetAllFilters(group);
            }
        }

        public static void ResetAllFilters(this IItemsFiltersManager itemsFiltersManager)
        {
            ResetAllFilters(itemsFiltersManager.ItemsFilters);
        }

        public static IReadOnlyList<IItemsFilterGroup> GetFilters(this IItemsFiltersManager itemsFiltersManager)
        {
            return GetFilters(itemsFiltersManager.ItemsFilters);
        }

        /// <summary>
        /// Creates one filter per view filter for the given supply type, evaluated eagerly into an
        /// array.
        /// </summary>
        public static IReadOnlyList<IItemsFilter> GetViewFilters(this IItemsFiltersManager itemsFiltersManager, ItemsSupplyType supplyType)
        {
            return itemsFiltersManager.ItemsViewFilters.Select(f => f.CreateFilter(supplyType)).ToArray();
        }

    }
}
