/*
 * Exposes one search filter group's text and filters to a search box. The constructor creates the
 * start and clear commands, finds the group through the filters manager, subscribes to its
 * text-change event, then wraps each of the group's filters and exposes them through
 * AdditionalFilters. The search text lives in the group, not here, and the group's change event
 * drives both the property notification and the re-query of command state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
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
    /// With shared creation, a composition container hands the same instance to every import, so
    /// the constructor's subscription and wrapping happen once per container.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ExportViewModel("GallerySearchFiltersViewModel")]
    internal class GallerySearchFiltersViewModel : ItemsFiltersViewModelBase
    {
        private readonly IItemsSearchFilterPluginGroup mSearchFilterGroup;
        private DelegateCommand mStartSearchCommand;
        private DelegateCommand mClearSearchCommand;

        #region Properties

        /// <summary>
        /// Reads and writes go straight to the search group; change notification comes back through
        /// SearchStringChanged.
        /// </summary>
        public string SearchString
        {
            get { return mSearchFilterGroup.SearchString; }
            set { mSearchFilterGroup.SearchString = value; }
        }

        public ICommand StartSearchCommand { get { return mStartSearchCommand; } }
        private void StartSearchAction()
        {
        }

        private bool CanStartSearch()
        {
            // A search can start only when the text has a non-whitespace character.
            return !string.IsNullOrWhiteSpace(SearchString);
        }

        public ICommand ClearSearchCommand { get { return mClearSearchCommand; } }

        private void ClearSearchAction()
        {
            SearchString = string.Empty;
        }

        private void ClearSearch()
        {
            
        }

        /// <summary>
        /// Clearing stays enabled even when the text is already empty.
        /// </summary>
        private bool CanClearSearch()
        {
            return true;
        }

        #endregion // Properties

        #region Constructor

        [ImportingConstructor]
        public GallerySearchFiltersViewModel(IDispatcherService dispatcher, IKeyboardService keyboardService, IItemsFiltersManager itemsFiltersManager)
            : base(dispatcher, keyboardService)
        {
            mStartSearchCommand = new DelegateCommand(StartSearchAction, CanStartSearch);
            mClearSearchCommand = new DelegateCommand(ClearSearchAction, CanClearSearch);

            // Single throws unless exactly one search filter group is registered.
            mSearchFilterGroup = itemsFiltersManager.ItemsFilters.OfType<IItemsSearchFilterPluginGroup>().Single();
            // This handler is the only place that raises SearchString notifications and refreshes
            // command state, so setting the text here does not notify bindings directly.
            mSearchFilterGroup.SearchStringChanged += OnSearchFilterGroupSearchStringChangedEventHandler;

            // Must run after the group lookup, because it reads mSearchFilterGroup.AllFilters.
            InitializeCollection();
        }

        private void InitializeCollection()
        {
            var wrappedFilters = new List<ItemsFilterViewModelBase>();
            foreach (IItemsFilterPlugin filter in mSearchFilterGroup.AllFilters)
            {
                // Each wrapper is given this view model as its container.
                var wrappedFilter = new ItemsSearchFilterViewModel(filter, this);
                wrappedFilters.Add(wrappedFilter);
            }
            // The wrappers are gathered first and then added with a single AddRange call.
            mItemsFilters.AddRange(wrappedFilters);

            // Only the additional view is created; MainFilters stays null for this view model.
            mAdditionalItemsFiltersCollectionView = new ListCollectionView(mItemsFilters);
        }

        #endregion // Constructor

        #region Event handlers

        private void OnSearchFilterGroupSearchStringChangedEventHandler(object sender, OldNewValueEventArgs<string> e)
        {
            OnPropertyChanged("SearchString");
            // Command availability depends on SearchString, so both commands are re-queried on
            // each change.
            mStartSearchCommand.RaiseCanExecuteChanged();
            mClearSearchCommand.RaiseCanExecuteChanged();

            // An empty or whitespace-only new value, such as "  ", counts as cleared text.
            if (string.IsNullOrWhiteSpace(e.NewValue)) ClearSearch();
        }

        #endregion // Event handlers
    }

    /// <summary>
    /// Adds nothing to the base wrapper and only gives search filters a type of their own.
    /// </summary>
    internal class ItemsSearchFilterViewModel : ItemsFilterViewModelBase
    {
        public ItemsSearchFilterViewModel(IItemsFilterPlugin filter, ItemsFiltersViewModelBase containingVM) : base(filter, containingVM)
        {
        }
    }
}
