/*
 * Exposes the filter plugin groups and the view filter plugins side by side.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public interface IItemsFiltersManager
    {
        IEnumerable<IItemsFiltersPluginGroup> ItemsFilters { get; }
        IEnumerable<IItemsViewFilterPlugin> ItemsViewFilters { get; }
    }
}
