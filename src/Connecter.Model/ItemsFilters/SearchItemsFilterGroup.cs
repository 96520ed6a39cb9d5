/*
 * Search plugin group that holds one default search filter and the current search string. It
 * matches that string against item file names and saves it through filter states.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using sybelio;

namespace Connecter.Model.ItemsFilters
{
    [Export(typeof(IItemsFiltersPluginGroup))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class SearchItemsFilterGroup : ItemsFiltersPluginGroupBase, IItemsSearchFilterPluginGroup
    {
        #region fields

        private string mSearchString;

        #endregion

        public override FilterPluginType FilterPluginType => FilterPluginType.Search;

        public string SearchString
        {
            get
            {
                return mSearchString;
            }

            set
            {
                // Setting the same value again does nothing, so SearchStringChanged only fires on
                // a real change and carries the old and new values.
                if (string.Equals(mSearchString, value))
                {
                    return;
                }

                var oldValue = mSearchString;
                mSearchString = value;
                RaiseSearchStringChanged(oldValue, value);
            }
        }

        public event OldNewValueEventHandler<string> SearchStringChanged;

        public SearchItemsFilterGroup()
        {
            mAllFilters.Add(new DefaultItemsSearchFilter(this));
        }

        public override IItemsFilterGroup CreateFilterGroup()
        {
            // Copies the string so the created group keeps the search as it was at creation; later
            // changes need a new group. Null or empty matches every item, otherwise it is a
            // case-insensitive substring test, so "chair" matches "Office_Chair_02".
            var searchString = SearchString;
            return new SimpleItemsFilterGroup(this, false, item => searchString.IsNullOrEmpty() || item.FileName.Value.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        public override IEnumerable<ItemsFilterState> GetFilterStates()
        {
            // Relies on the constructor's default filter being the first and only entry; its state
            // carries the search string as Data.
            var filter = (DefaultItemsSearchFilter)mAllFilters.First();

            return new[] { new ItemsFilterState(filter.ID, filter.IsActive, filter.IsInverted, SearchString) };
        }

        public override void SetFilterStates(IEnumerable<ItemsFilterState> filterStates)
        {
            var filter = (DefaultItemsSearchFilter)mAllFilters.First();

            var filterState = filterStates.FirstOrDefault(s => s.FilterID == filter.ID);

            // Without a state for this filter, the current search string is kept.
            if (filterState != null)
            {
                SearchString = filterState.Data;
            }
        }

        private void RaiseSearchStringChanged(string? oldValue, string? newValue)
        {
            SearchStringChanged?.Invoke(this, new OldNewValueEventArgs<string?>(oldValue, newValue));
        }
    }
}
