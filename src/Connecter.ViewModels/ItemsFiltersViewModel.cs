/*
 * Wraps the filter plugins from the filters manager into view models and shows them in two
 * filtered, sorted views over one shared collection. It also tracks whether the filter menu is
 * visible. At construction the wrappers are added to the base class collection. One view then
 * admits Main-type filters and the other Additional-type filters, and both order by priority and
 * then by name. Visibility follows the current-state service: it is true while a current items
 * container exists, and every change is copied into UIState.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Data;
using Connecter.Composition;
using Connecter.Input;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Services;
using Connecter.ViewModels;
using sybelio;
using sybelio.Collections;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
    /// <summary>
    /// View Model to rule the group of item filters: The main items filters, the secondary ones (right side) and the hex/search filter box
    /// </summary>
    [ExportViewModel("ItemsFiltersViewModel")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ItemsFiltersViewModel : ItemsFiltersViewModelBase
    {
        private bool mIsVisible;

        #region Injected

        internal IMessageMediator MessageMediator { get; private set; }

        #endregion // Injected

        public bool IsVisible
        {
            get { return mIsVisible; }
            set
            {
                // An equal value returns early, so neither the change notification nor the UIState
                // write happens.
                if (mIsVisible == value) return;
                mIsVisible = value;
                OnPropertyChanged();

                UIState.Instance.IsItemFiltersMenuVisible = value;
            }
        }

        #region Constructor


        [ImportingConstructor]
        public ItemsFiltersViewModel(IDispatcherService dispatcher, IMessageMediator messageMediator, IKeyboardService keyboardService, ICurrentStateService stateService, IItemsFiltersManager itemsFiltersManager)
            : base(dispatcher, keyboardService)
        {
            MessageMediator = messageMediator;

            // IsVisible stays false until this event reports a non-null container.
            stateService.CurrentItemsContainerChanged += OnStateServiceCurrentItemsContainerChangedEventHandler;

            // Runs after the base constructor has created the empty filter collection that
            // InitializeFilters fills.
            InitializeFilters(itemsFiltersManager.ItemsFilters);
        }

        #endregion // Constructor

        #region Filter list handling

        private void InitializeFilters(IEnumerable<IItemsFiltersPluginGroup> filterGroups)
        {
            IEnumerable<ItemsFilterViewModelBase> wrappedFilters = WrapFilters(filterGroups);
            // Filled before the views are created, so both views see every wrapper from the start.
            mItemsFilters.AddRange(wrappedFilters);

            mMainItemsFiltersCollectionView = new ListCollectionView(mItemsFilters);
            // Position -1 leaves the view with no current item, so the bound list starts with
            // nothing selected.
            mMainItemsFiltersCollectionView.MoveCurrentToPosition(-1); // Disable selection
            mMainItemsFiltersCollectionView.CustomSort = new ByOrderingPriorityItemsFiltersComparer();
            mMainItemsFiltersCollectionView.Filter = vm =>
                                                     {
                                                         var item = vm as ItemsFilterViewModelBase;
                                                         // The main view admits only ItemsFilterViewModelBase
                                                         // entries whose plugin type is Main.
                                                         return item != null && item.Filter.FilterPluginType == FilterPluginType.Main;
                                                     };

            mAdditionalItemsFiltersCollectionView = new ListCollectionView(mItemsFilters);
            mAdditionalItemsFiltersCollectionView.MoveCurrentToPosition(-1); // Disable selection
            mAdditionalItemsFiltersCollectionView.CustomSort = new ByOrderingPriorityItemsFiltersComparer();
            mAdditionalItemsFiltersCollectionView.Filter = vm =>
                                                     {
                                                         var item = vm as ItemsFilterViewModelBase;
                                                         // Unlike the main view, an entry that is not an
                                                         // ItemsFilterViewModelBase passes here; otherwise
                                                         // only Additional plugins are shown.
                                                         return item == null || item.Filter.FilterPluginType == FilterPluginType.Additional;
                                                     };

            // The views are assigned after construction of the base class, so bindings to both
            // properties are told to read them again.
            OnPropertyChanged("MainFilters");
            OnPropertyChanged("AdditionalFilters");
        }

        private IEnumerable<ItemsFilterViewModelBase> WrapFilters(IEnumerable<IItemsFiltersPluginGroup> filterGroups)
        {
            var result = new List<ItemsFilterViewModelBase>();
            // Groups that implement IItemsSearchFilterPluginGroup get no wrappers; if every group
            // is one, an empty list is returned.
            IEnumerable<IItemsFiltersPluginGroup> mainGroups = filterGroups.Where(fg => !(fg is IItemsSearchFilterPluginGroup));
            if (!mainGroups.Any()) return result;

            // The subfilter pool is drawn from every group, search groups included, so a main
            // filter can receive subfilters from a group that is not itself wrapped.
            IDynamicItemsFilterPlugin[] allDynamicGroupFilters =
                filterGroups.SelectMany(g => g.AllFilters)
                            .OfType<IDynamicItemsFilterPlugin>()
                            .Where(f => f.IsSubfilter)
                            .ToArray();

            // Each group of filters
            foreach (IItemsFiltersPluginGroup fg in mainGroups)
            {
                // Each filter of the group
                foreach (IItemsFilterPlugin filter in fg.AllFilters)
                {
                    ItemsFilterViewModelBase item = null;

                    // The filter defines the display of the secondary filter
                    if (filter.FilterPluginType == FilterPluginType.Main)
                    {
                        // Main plugins must implement IDynamicItemsFilterPlugin for this cast to
                        // succeed.
                        var dynamicFilter = (IDynamicItemsFilterPlugin)filter;
                        // Every pooled subfilter for which IsSubfilterOf returns true becomes a
                        // child; one subfilter that matches two main filters is handed to both.
                        IDynamicItemsFilterPlugin[] filterSubFilters = allDynamicGroupFilters.Where(df => df.IsSubfilterOf(dynamicFilter)).ToArray();
                        item = new MainItemsFilterViewModel(dynamicFilter, this, filterSubFilters);
                    }
                    else if (filter.FilterPluginType == FilterPluginType.Additional)
                    {
                        item = new AdditionalItemsFilterViewModel((IDynamicItemsFilterPlugin)filter, this);
                    }

                    // Plugins of any other type leave item null and are dropped.
                    if (item != null) result.Add(item);
                }
            }
            return result;
        }

        #endregion  // Filter list handling

        #region Event handlers

        private void OnStateServiceCurrentItemsContainerChangedEventHandler(object sender, OldNewValueEventArgs<IItemsContainer> e)
        {
            // Example: a new non-null container makes the menu visible, and a null container hides
            // it.
            IsVisible = e.NewValue != null;
        }

        #endregion // Event handlers
    }

    /// <summary>
    /// Orders filter wrappers by ascending OrderingPriority and then by case-insensitive display
    /// name; both arguments must be FilterViewModelBase, or the casts throw.
    /// </summary>
    internal class ByOrderingPriorityItemsFiltersComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            var xVmIFVMB = (FilterViewModelBase) x;
            var yVmIFVMB = (FilterViewModelBase) y;

            // Example: priorities 1 and 2 give -1, so 1 sorts first; equal priorities with names
            // "beta" and "Alpha" fall through to the name compare and put "Alpha" first.
            if (xVmIFVMB.OrderingPriority > yVmIFVMB.OrderingPriority)
            {
                return 1;
            }

            if (xVmIFVMB.OrderingPriority < yVmIFVMB.OrderingPriority)
            {
                return -1;
            }

            // Same order priority, sorts by name:
            return string.Compare(xVmIFVMB.DisplayName, yVmIFVMB.DisplayName, true);
        }
    }
}
