/*
 * Exported as one shared group that holds the two filters, each created with the group and the
 * dispatcher. CreateFilterGroup builds an ItemsFilter from each active filter and combines them in
 * a FiltersGroup.
 */
#region Using Directives

using Connecter.Model.BusinessObjects;
using Connecter.Services;

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

#endregion

namespace Connecter.Model.ItemsFilters
{
  [Export(typeof(IItemsFiltersPluginGroup))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal class MaxItemsFilterGroup : ItemsFiltersPluginGroupBase
  {
    #region Public Methods

    public override FilterPluginType FilterPluginType
    {
      get { return FilterPluginType.Runtime; }
    }

    [ImportingConstructor]
    public MaxItemsFilterGroup(IDispatcherService dispatcher)
    {
      mAllFilters.Add(new ByMaxVersionItemsFilter(this, dispatcher));
      mAllFilters.Add(new ByRendererItemsFilter(this, dispatcher));
    }

    public override IItemsFilterGroup CreateFilterGroup()
    {
      FiltersGroup group = new FiltersGroup(this, PassesFilterGroup);

      foreach (ItemsFilterPluginBase activeFilter in mActiveFilters)
      {
        ItemsFilter filter = activeFilter.CreateFilter();
        group.Add(filter);
      }

      return group;
    }

    private Boolean PassesFilterGroup(IEnumerable<ItemsFilter> filters, IBaseItem item)
    {
      if (filters.Any() == false)
      {
        return true;
      }

      // Filters are combined with OR: an item passes when any active filter passes it, and every
      // item passes when no filter is active.
      return filters.Any(f => f.PassesFilter(item));
    }

    #endregion
  }
}
