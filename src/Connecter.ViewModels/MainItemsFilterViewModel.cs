/*
 * Represents the main dynamic filter together with its sub-filters. It owns a
 * DynamicFiltersCollectionViewModel for the other plugins and an ItemsFiltersTooltipsViewModel for
 * its tooltips. Its display name is the filter's item count. IsFilterInDefaultState is recomputed
 * whenever active entries of the main filter or any sub-filter change, entries change, or an
 * entry's visibility changes. IsActive toggles the filter within its group, and a Control-click
 * makes it the only active filter.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Connecter.Input;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Tooltips;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
    internal class MainItemsFilterViewModel : DynamicItemsFilterViewModelBase
    {
        private readonly IKeyboardService mKeyboardService;

        public override bool IsActive
        {
            get { return base.IsActive; }
            set
            {
                // On a Control-click, if this is the group's only active filter, all filters are
                // re-enabled; otherwise this filter becomes the only active one.
                if (mKeyboardService.IsControlActive())
                {
                    if (IsActive)
                    {
                        if (Filter.Group.ActiveFilters.Count() == 1)
                        {
                            Filter.Group.ActivateAllFilter();
                            return;
                        }
                    }
                    Filter.Group.ActivateSingleFilter(Filter.ID);
                }
                else
                {
                    // A normal click flips the current state; the value passed in is ignored.
                    base.IsActive = !Filter.IsActive;
                }
            }
        }

        public ItemsFiltersTooltipsViewModel TooltipsViewModel { get; private set; }
        
        private bool mIsFilterInDefaultState;

        public bool IsFilterInDefaultState
        {
            get { return mIsFilterInDefaultState; }
            set
            {
                if (mIsFilterInDefaultState == value)
                {
                    return;
                }
                mIsFilterInDefaultState = value;
                OnPropertyChanged("IsFilterInDefaultState");
            }
        }

        public DynamicFiltersCollectionViewModel DynamicFiltersCollectionViewModel { get; private set; }

        public MainItemsFilterViewModel(IDynamicItemsFilterPlugin filter, ItemsFiltersViewModel containingVM, IEnumerable<IDynamicItemsFilterPlugin> filters) : base(filter, containingVM)
        {
            mKeyboardService = containingVM.KeyboardService;
            DynamicFiltersCollectionViewModel = new DynamicFiltersCollectionViewModel(containingVM, filters);
            foreach (var otherFilter in filters)
            {
                otherFilter.ActiveEntriesChanged += OnFilterPluginActiveEntriesChangedEventHandler;
            }

            filter.ActiveEntriesChanged += OnFilterPluginActiveEntriesChangedEventHandler;
            TooltipsViewModel = new ItemsFiltersTooltipsViewModel(this, containingVM.MessageMediator);
        }

        private void RefreshDisplayName()
        {
            DisplayName = Filter.ItemsCount.ToString();
        }

        private void RefreshIsFilterInDefaultState()
        {
            IsFilterInDefaultState = GetIsInDefaultState();
        }

        private bool GetIsInDefaultState()
        {
            // Default means every valid entry of the main filter is active and no sub-filter has
            // an active entry. For example, all main entries on plus one sub-filter entry on gives
            // false.
            if (DynamicFilter.DynamicEntries.Where(e => e.IsValid).Any(e => e.IsActive == false))
            {
                return false;
            }
            // Each item in the sorted view is cast to DynamicItemsFilterViewModelBase; the items
            // are OtherItemsFilterViewModel instances, which derive from it.
            foreach (DynamicItemsFilterViewModelBase subfilterVM in DynamicFiltersCollectionViewModel.DynamicFilters)
            {
                if(subfilterVM.DynamicFilter.DynamicEntries.Any(e => e.IsActive))
                {
                    return false;
                }
            }
            return true;
        }

        protected override void OnEntriesChanged()
        {
            base.OnEntriesChanged();
            RefreshIsFilterInDefaultState();
        }

        protected override void OnFilterIsActiveChanged()
        {
            base.OnFilterIsActiveChanged();
            // The name is refreshed when the active state flips as well as when ItemsCount
            // changes.
            RefreshDisplayName();
        }

        protected override void OnSelectAllChanged()
        {
            // Select-all sets every plugin entry, invalid ones included, directly rather than
            // through the entry view models.
            if (SelectAll)
            {
                foreach (var entry in DynamicFilter.DynamicEntries)
                {
                    entry.Activate();
                }
            }
            else
            {
                foreach (var entry in DynamicFilter.DynamicEntries)
                {
                    entry.Deactivate();
                }
            }
        }

        protected override void OnEntryVisibilityChanged(DynamicFilterEntryViewModel vm)
        {
            base.OnEntryVisibilityChanged(vm);
            RefreshIsFilterInDefaultState();
        }

        protected override void OnFilterPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            base.OnFilterPropertyChangedEventHandler(sender, e);
            if (e.PropertyName == "ItemsCount")
            {
                RefreshDisplayName();
            }
        }

        private void OnFilterPluginActiveEntriesChangedEventHandler(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            RefreshIsFilterInDefaultState();
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // Removes the handlers added in the constructor to the main plugin and to each
            // sub-filter plugin; the sub-filters are reached through their view models'
            // DynamicFilter.
            DynamicFilter.ActiveEntriesChanged -= OnFilterPluginActiveEntriesChangedEventHandler;
            foreach (DynamicItemsFilterViewModelBase otherFilter in DynamicFiltersCollectionViewModel.DynamicFilters)
            {
                otherFilter.DynamicFilter.ActiveEntriesChanged -= OnFilterPluginActiveEntriesChangedEventHandler;
            }
        }
    }
}
