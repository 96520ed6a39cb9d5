/*
 * Collects the filters of one plugin group and leaves the pass-or-fail decision for an item to the
 * function given at construction, which receives every filter added so far.
 */
using System;
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.ItemsFilters
{
   internal class FiltersGroup : IItemsFilterGroup
   {
      public IItemsFiltersPluginGroup ItemsFiltersPluginGroup { get; private set; }

      public FiltersGroup(IItemsFiltersPluginGroup group, Func<IEnumerable<ItemsFilter>, IBaseItem, bool> onPassesFilter)
      {
         ItemsFiltersPluginGroup = group;
         mOnPassesFilter = onPassesFilter;
         mFilters = new List<ItemsFilter>();
      }

      public void Add(ItemsFilter filter)
      {
         mFilters.Add(filter);
      }

      public bool PassesGroup(IBaseItem obj)
      {
         // With no filters added, the result is whatever the supplied function returns for an
         // empty sequence.
         return mOnPassesFilter(mFilters, obj);
      }

      List<ItemsFilter> mFilters;

      Func<IEnumerable<ItemsFilter>, IBaseItem, bool> mOnPassesFilter;
   }
}
