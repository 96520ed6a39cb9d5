using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model
{
  public static class IItemsFiltersManagerExtensions
  {
    public static void ResetAllFilters(this IItemsFiltersManager itemsFiltersManager)
    {
      itemsFiltersManager.ItemsFilters.ResetAllFilters();
    }
    
    public static IReadOnlyList<IItemsFilterGroup> GetFilters(this IItemsFiltersManager itemsFiltersManager)
    {
      return itemsFiltersManager.ItemsFilters.GetFilters();
    }


    /// <summary>
    /// Gets the filters "for use" by the view. Internal plugins are by default supplying filters based
    /// on the specified esupply type, but this filters are really for use by the UI to filter the
    /// items displayed. E.c. a plugin might give only filters supporting selected items. But the service
    /// also is called to get filters "for the view" - to be used by the UI to remove unwanted items.
    /// </summary>
    /// <returns>Collection of filters.</returns>
    public static IReadOnlyList<IItemsFilter> GetViewFilters(this IItemsFiltersManager itemsFiltersManager, ItemsSupplyType supplyType)
    {
        // Builds new view filters for the given supply type on every call.
        var viewFilters = itemsFiltersManager.ItemsViewFilters
            .Select(f => f.CreateFilter(supplyType))
            .ToArray();

        return viewFilters;
    }
  }
}
