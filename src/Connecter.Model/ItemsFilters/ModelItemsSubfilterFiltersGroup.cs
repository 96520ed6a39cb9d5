/*
 * Main-subfilter plugin group that holds the max-version and renderer filters and builds filter
 * groups from whichever of them are active, combined with OR.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Model.BusinessObjects;
using Connecter.Services;

namespace Connecter.Model.ItemsFilters
{
    [Export(typeof(IItemsFiltersPluginGroup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ModelItemsSubfilterFiltersGroup : ItemsFiltersPluginGroupBase
    {
        #region public properties

        public override FilterPluginType FilterPluginType
        {
            get
            {
                return FilterPluginType.MainSubfilter;
            }
        }

        #endregion

        [ImportingConstructor]
        public ModelItemsSubfilterFiltersGroup(IDispatcherService dispatcher)
        {
            mAllFilters.Add(new ByMaxVersionItemsFilter(this, dispatcher));

            mAllFilters.Add(new ByRendererItemsFilter(this, dispatcher));
        }

        #region public methods

        public override IItemsFilterGroup CreateFilterGroup()
        {
            // Each call makes new filter instances from the plugins active right now, so later
            // activation changes need a new group.
            var filterGroup = new FiltersGroup(this, PassesFilterGroup);

            foreach (var plugin in mActiveFilters)
            {
                var filter = plugin.CreateFilter();

                filterGroup.Add(filter);
            }

            return filterGroup;
        }
        #endregion

        #region private methods

        private bool PassesFilterGroup(IEnumerable<ItemsFilter> filters, IBaseItem item)
        {
            if (!filters.Any())
            {
                return true;
            }

            // An item passes if no filter is active or if at least one filter passes it. Example:
            // with the version and renderer filters both active, an item that only the renderer
            // filter accepts still passes.
            return filters.Any(f => f.PassesFilter(item));
        }
        #endregion
    }
}
