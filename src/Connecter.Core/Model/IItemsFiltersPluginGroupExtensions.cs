using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model
{
  public static class IItemsFiltersPluginGroupExtensions
  {
    /// <summary>
    /// Gets the items filter states.
    /// </summary>
    /// <param name="groups"></param>
    /// <returns>Item filter states.</returns>
    public static IEnumerable<ItemsFilterState> GetStates(this IEnumerable<IItemsFiltersPluginGroup> groups)
    {
      // ToArray takes a snapshot, so later filter changes do not alter the returned states.
      return groups.SelectMany(fg => fg.GetFilterStates()).ToArray();
    }

    /// <summary>
    /// Sets the filter states.
    /// </summary>
    /// <param name="groups"></param>
    /// <param name="states">Filter states to set.</param>
    public static void SetStates(this IEnumerable<IItemsFiltersPluginGroup> groups, IEnumerable<ItemsFilterState> states)
    {
      // Every group gets the full state list and presumably picks its own entries by filter ID.
      foreach (var group in groups)
      {
        group.SetFilterStates(states);
      }
    }

    /// <summary>
    /// Gets the filters contained in this management filter.
    /// </summary>
    /// <param name="groups"></param>
    /// <returns>Instances of filter groups.</returns>
    public static IReadOnlyList<IItemsFilterGroup> GetFilters(this IEnumerable<IItemsFiltersPluginGroup> groups)
    {
      // Each call creates new filter group instances.
      return groups.Select(g => g.CreateFilterGroup()).ToList();
    }

    public static void ResetAllFilters(this IItemsFiltersPluginGroup group)
    {
      foreach (var filter in group.AllFilters)
      {
        filter.Reset();
      }
    }

    /// <summary>
    /// Resets every filter in every group, in group order.
    /// </summary>
    public static void ResetAllFilters(this IEnumerable<IItemsFiltersPluginGroup> groups)
    {
      foreach (var group in groups)
      {
        group.ResetAllFilters();
      }
    }
  }
}
