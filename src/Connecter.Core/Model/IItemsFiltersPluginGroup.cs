using System;
using System.Collections.Generic;

namespace Connecter.Model
{
    /// <summary>
    /// A set of filters of one plugin type, addressed by their string IDs.
    /// </summary>
    public interface IItemsFiltersPluginGroup
    {
        FilterPluginType FilterPluginType { get; }
        bool AreAllFiltersActive { get; }

        IEnumerable<IItemsFilterPlugin> AllFilters { get; }
        IEnumerable<IItemsFilterPlugin> ActiveFilters { get; }

        event EventHandler ActiveFiltersChanged;

        bool IsFilterActive(string id);

        /// <summary>
        /// Brings back the group's default active filters.
        /// </summary>
        void ActivateDefaultFilters();

        void ActivateAllFilter();

        /// <summary>
        /// Returns whether the filter became active; an unknown or already active ID gives false.
        /// </summary>
        bool ActivateFilter(string id);

        /// <summary>
        /// Makes the given filter the only active one in the group.
        /// </summary>
        bool ActivateSingleFilter(string id);

        /// <summary>
        /// Deactivates a filter with the specified ID.
        /// </summary>
        /// <param name="id">The ID of the filter to deactivate.</param>
        /// <returns>True if the filter was active, and was sucessfully deactivated;
        /// otherwise, false.</returns>
        bool DeactivateFilter(string id);

        /// <summary>
        /// Check these before calling ActivateFilter or DeactivateFilter.
        /// </summary>
        bool CanActivateFilter(string id);
        bool CanDeactivateFilter(string id);

        /// <summary>
        /// The filters are evaluated as one combined group.
        /// </summary>
        IItemsFilterGroup CreateFilterGroup();

        /// <summary>
        /// Save and restore which filters are active; SetFilterStates applies states saved by
        /// GetFilterStates.
        /// </summary>
        IEnumerable<ItemsFilterState> GetFilterStates();
        void SetFilterStates(IEnumerable<ItemsFilterState> filterStates);

    }
}
