/*
 * Builds a sorted, bindable list with one OtherItemsFilterViewModel per dynamic filter plugin and
 * tracks whether any of those plugins currently has entries. The list view is sorted by ordering
 * priority and starts with no current item. Visibility is recomputed on every EntriesChanged event
 * from any of the plugins, and those subscriptions are dropped in OnDispose.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Connecter.Model;
using Connecter.Services;
using sybelio.Collections;

namespace Connecter.ViewModels
{
    internal class DynamicFiltersCollectionViewModel : BaseViewModel
    {
        private ObservableCollectionEx<ItemsFilterViewModelBase> mFilters;

        private bool mIsVisible;
        public bool IsVisible
        {
            get { return mIsVisible; }
            set
            {
                if (Equals(mIsVisible, value))
                {
                    return;
                }
                mIsVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        private readonly ListCollectionView mDynamicFiltersCollectionView;
        public ICollectionView DynamicFilters
        {
            get { return mDynamicFiltersCollectionView; }
        }

        internal IEnumerable<ItemsFilterViewModelBase> DynamicFiltersInternal
        {
            get { return mFilters; }
        }

        public DynamicFiltersCollectionViewModel(ItemsFiltersViewModelBase containingVM, IEnumerable<IDynamicItemsFilterPlugin> filters)
        {
            mFilters = new ObservableCollectionEx<ItemsFilterViewModelBase>(filters.Select(f => new OtherItemsFilterViewModel(f, containingVM)));
            mDynamicFiltersCollectionView = new ListCollectionView(mFilters);
            // Position -1 leaves no item current at start.
            mDynamicFiltersCollectionView.MoveCurrentToPosition(-1);
            mDynamicFiltersCollectionView.CustomSort = new ByOrderingPriorityItemsFiltersComparer();
            foreach (var filter in filters)
            {
                filter.EntriesChanged += OnEntriesChangedEventHandler;
            }
            // Visible when at least one plugin has any entry; with no plugins Any returns false,
            // so the panel starts hidden.
            IsVisible = mFilters.Select(vm => vm.Filter).Cast<IDynamicItemsFilterPlugin>().Any(f => f.DynamicEntries.Any());
        }

        private void OnEntriesChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsVisible = mFilters.Select(vm => vm.Filter).Cast<IDynamicItemsFilterPlugin>().Any(f => f.DynamicEntries.Any());
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // Plugins are reached through each view model's Filter and cast back to the plugin
            // type. The cast holds because every view model here was built from a plugin in the
            // constructor.
            foreach (var filter in mFilters.Select(vm => vm.Filter).Cast<IDynamicItemsFilterPlugin>())
            {
                filter.EntriesChanged -= OnEntriesChangedEventHandler;
            }
        }
    }
}
