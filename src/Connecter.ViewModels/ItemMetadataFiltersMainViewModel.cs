/*
 * Lists the dynamic metadata filters as a single shared view model exported by name and keeps a
 * summary of them up to date. The constructor takes the filter plugins from the filters manager,
 * wraps each one, and fixes the list with ToArray. After that, a change in any wrapper's
 * visibility, or a call to OnEntryIsActiveChanged, runs Refresh. Refresh recomputes three things:
 * the placeholder shown when no filter is visible, HasVisibleFilters, and the count of active
 * entries in the reset title.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Composition;
using Connecter.Model;
using Connecter.Services;
using sybelio.ComponentModel;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ExportViewModel("ItemMetadataFiltersMainViewModel")]
    internal class ItemMetadataFiltersMainViewModel : BaseViewModel
    {
        private readonly IItemsFiltersManager mItemsFiltersManager;

        /// <summary>
        /// This starting text is the same string RefreshResetFiltersTitle produces when no entry is
        /// active. The constructor's Refresh replaces it.
        /// </summary>
        private string mResetFiltersTitle = "Reset filters (0)";
        private bool mHasVisibleFilters;

        internal IDispatcherService DispatcherService { get; private set; }

        public System.Collections.Generic.IEnumerable<ItemMetadataFilterViewModel> Filters { get; private set; }

        public bool HasVisibleFilters
        {
            get { return mHasVisibleFilters; }
            set
            {
                if (mHasVisibleFilters == value)
                    return;

                mHasVisibleFilters = value;
                OnPropertyChanged("HasVisibleFilters");
                OnHasVisibleFiltersChanged();
            }
        }

        private void OnHasVisibleFiltersChanged()
        {
            RefreshFriendlyState();
        }

        public string ResetFiltersTitle
        {
            get { return mResetFiltersTitle; }
            set
            {
                if (string.Equals(mResetFiltersTitle, value))
                    return;

                mResetFiltersTitle = value;
                OnPropertyChanged("ResetFiltersTitle");
            }
        }

        public FriendlyStateViewModel FriendlyStateViewModel { get; private set; }
        public DelegateCommand ResetFilters { get; private set; }
        /// <summary>
        /// Resets the plugin behind every wrapper, hidden ones included.
        /// </summary>
        private void ResetFiltersAction() { foreach (var filter in Filters) filter.Filter.Reset(); }

        [ImportingConstructor]
        public ItemMetadataFiltersMainViewModel(IItemsFiltersManager itemsFiltersManager, IDispatcherService dispatcherService)
        {
            mItemsFiltersManager = itemsFiltersManager;
            DispatcherService = dispatcherService;

            // Filters
            {
                // The sort by OrderingPriority runs on the flattened AllFilters of every filter
                // whose plugin type is Dynamic. OfType then drops the plugins that do not
                // implement IDynamicItemsFilterPlugin, keeping the order of the rest.
                Filters = mItemsFiltersManager.ItemsFilters.Where(f => f.FilterPluginType == FilterPluginType.Dynamic).SelectMany(f => f.AllFilters).OrderBy(f => f.OrderingPriority).OfType<IDynamicItemsFilterPlugin>()
                    .Select(f => new ItemMetadataFilterViewModel(this, f))
                    .ToArray();

                foreach (var filter in Filters)
                    filter.PropertyChanged += OnFilterPropertyChangedEventHandler;
            }

            // Commands
            ResetFilters = new DelegateCommand(ResetFiltersAction);

            // Others
            FriendlyStateViewModel = new FriendlyStateViewModel();

            Refresh();
        }

        /// <summary>
        /// RefreshFriendlyState runs first, using the old HasVisibleFilters value. If
        /// RefreshHasVisibleFilters then flips that value, the setter calls RefreshFriendlyState
        /// again, so the placeholder always ends up matching.
        /// </summary>
        private void Refresh()
        {
            RefreshFriendlyState();
            RefreshHasVisibleFilters();
            RefreshResetFiltersTitle();
        }

        private void RefreshFriendlyState()
        {
            if (HasVisibleFilters) FriendlyStateViewModel.Hide();
            else FriendlyStateViewModel.Show("FilterIconGeometry", "Filter options appear here when available.");
        }

        private void RefreshHasVisibleFilters()
        {
            HasVisibleFilters = Filters.Any(f => f.IsVisible);
        }

        private void RefreshResetFiltersTitle()
        {
            // Counts active entries across all filters, visible or not. For example, two filters
            // with 3 and 1 active entries give "Reset filters (4)".
            ResetFiltersTitle = string.Format("Reset filters ({0})", Filters.SelectMany(f => f.Entries).Count(f => f.IsActive));
        }

        /// <summary>
        /// Runs a full Refresh whichever entry changed; the entry passed in is not used to narrow
        /// the work.
        /// </summary>
        internal void OnEntryIsActiveChanged(ItemMetadataFilterEntryViewModel entryVM)
        {
            Refresh();
        }

        private void OnFilterPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            // Only a change in a wrapper's visibility triggers a refresh; other property changes
            // from the filters are ignored.
            if (e.HasIsVisibleChanged())
                Refresh();
        }
    }
}
