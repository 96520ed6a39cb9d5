/*
 * Keeps a group's filters and the subset that is currently active, and tells listeners when that
 * subset changes. Each method changes the active list first, then raises IsActiveChanged on the
 * affected filters, then the group's ActiveFiltersChanged, so handlers see the final list. A
 * disabled filter is never added by these methods; a request for one only records
 * IsActiveStateWhenDisabled. IDs are compared with string.Equals, which is ordinal.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace Connecter.Model.ItemsFilters
{
    internal abstract class ItemsFiltersPluginGroupBase : IItemsFiltersPluginGroup
    {
        /// <summary>
        /// Every filter in the group, whether enabled or not. mActiveFilters is kept in the order
        /// filters were activated.
        /// </summary>
        protected List<ItemsFilterPluginBase> mAllFilters = new List<ItemsFilterPluginBase>();
        protected List<ItemsFilterPluginBase> mActiveFilters = new List<ItemsFilterPluginBase>();

        public abstract FilterPluginType FilterPluginType { get; }

        public abstract IItemsFilterGroup CreateFilterGroup();

        public IEnumerable<IItemsFilterPlugin> AllFilters => mAllFilters;

        public IEnumerable<IItemsFilterPlugin> ActiveFilters => mActiveFilters;

        /// <summary>
        /// Compares counts only. For example, with 4 filters of which 3 are enabled, 3 active
        /// filters give true.
        /// </summary>
        public bool AreAllFiltersActive => mAllFilters.Where(f => f.IsEnabled).Count() == mActiveFilters.Count;

        public event EventHandler? ActiveFiltersChanged;

        public bool IsFilterActive(string id)
        {
            return ActiveFilters.Any(f => string.Equals(f.ID, id));
        }

        /// <summary>
        /// Rebuilds the list from the enabled filters and raises IsActiveChanged on each of them,
        /// including those that were already active.
        /// </summary>
        public void ActivateAllFilter()
        {
            if (AreAllFiltersActive)
            {
                return;
            }

            mActiveFilters.Clear();
            foreach (var filter in mAllFilters.Where(f => f.IsEnabled))
            {
                mActiveFilters.Add(filter);
            }

            foreach (var filter in mActiveFilters)
            {
                filter.RaiseIsActiveChanged();
            }

            RaiseActiveFiltersChanged();
        }

        /// <summary>
        /// Returns true with no events if the filter is already active. It returns false for an
        /// unknown ID, and for a disabled filter after recording the requested state.
        /// </summary>
        public bool ActivateFilter(string id)
        {
            if (mActiveFilters.Any(f => string.Equals(f.ID, id)))
            {
                return true;
            }

            ItemsFilterPluginBase? filterPlugin = mAllFilters.FirstOrDefault(f => string.Equals(f.ID, id));
            if (filterPlugin == null)
            {
                return false;
            }

            if (!filterPlugin.IsEnabled)
            {
                filterPlugin.IsActiveStateWhenDisabled = true;
                return false;
            }

            mActiveFilters.Add(filterPlugin);
            filterPlugin.RaiseIsActiveChanged();
            RaiseActiveFiltersChanged();

            return true;
        }

        /// <summary>
        /// Returns true with no events when this filter is already the only active one. Otherwise
        /// it raises the change for the new filter first, then for each filter that was replaced.
        /// For example, with A and B active, choosing B leaves [B] and raises B, then A.
        /// </summary>
        public bool ActivateSingleFilter(string id)
        {
            if (mActiveFilters.Count == 1 && string.Equals(mActiveFilters[0].ID, id))
            {
                return true;
            }

            ItemsFilterPluginBase? filterPlugin = mAllFilters.FirstOrDefault(f => string.Equals(f.ID, id));
            if (filterPlugin == null)
            {
                return false;
            }

            if (!filterPlugin.IsEnabled)
            {
                filterPlugin.IsActiveStateWhenDisabled = true;
                return false;
            }


            var oldActiveFilters = mActiveFilters.ToArray();
            mActiveFilters.Clear();
            mActiveFilters.Add(filterPlugin);

            filterPlugin.RaiseIsActiveChanged();

            foreach (var oldFilter in oldActiveFilters)
            {
                if (string.Equals(oldFilter.ID, id))
                    continue;
                oldFilter.RaiseIsActiveChanged();
            }

            RaiseActiveFiltersChanged();

            return true;
        }

        /// <summary>
        /// A filter that is not active counts as success. If a disabled filter has that ID, its
        /// remembered state is cleared. CanDeactivateFilter can refuse before anything changes.
        /// </summary>
        public bool DeactivateFilter(string id)
        {
            int index = mActiveFilters.FindIndex(f => string.Equals(f.ID, id));
            if (index < 0)
            {
                ItemsFilterPluginBase? filter = mAllFilters.FirstOrDefault(f => !f.IsEnabled && string.Equals(f.ID, id));
                if (filter != null)
                {
                    filter.IsActiveStateWhenDisabled = false;
                }
                return true;
            }

            if (!CanDeactivateFilter(id))
            {
                return false;
            }

            var filterPlugin = mActiveFilters[index];
            mActiveFilters.RemoveAt(index);
            filterPlugin.RaiseIsActiveChanged();
            RaiseActiveFiltersChanged();

            return true;
        }

        /// <summary>
        /// By default any known ID qualifies, even the ID of a disabled filter.
        /// </summary>
        public virtual bool CanActivateFilter(string id)
        {
            return mAllFilters.Any(f => string.Equals(f.ID, id));
        }

        public virtual bool CanDeactivateFilter(string id)
        {
            return true;
        }

        public virtual void ActivateDefaultFilters()
        {
        }

        /// <summary>
        /// ToArray returns a snapshot, so later activations do not change it.
        /// </summary>
        public virtual IEnumerable<ItemsFilterState> GetFilterStates()
        {
            return AllFilters.Select(f => new ItemsFilterState(f.ID, f.IsActive, f.IsInverted, null)).ToArray();
        }

        /// <summary>
        /// IsInverted is set before Activate or Deactivate, so activation sees the new inversion.
        /// Unknown IDs are ignored, and for a repeated ID the last state wins.
        /// </summary>
        public virtual void SetFilterStates(IEnumerable<ItemsFilterState> filterStates)
        {
            foreach (var state in filterStates)
            {
                var filter = AllFilters.FirstOrDefault(f => f.ID == state.FilterID);
                if (filter is not null)
                {
                    filter.IsInverted = state.IsInverted;
                    if (state.IsActive)
                    {
                        filter.Activate();
                    }
                    else
                    {
                        filter.Deactivate();
                    }
                }
            }
        }

        /// <summary>
        /// The null-conditional call makes raising the event with no subscribers a no-op.
        /// </summary>
        protected void RaiseActiveFiltersChanged()
        {
            ActiveFiltersChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
