/*
 * Holds the state shared by the filter-list view models: one observable collection of filter
 * wrappers, the two list views a derived class builds over it, the dispatcher and keyboard
 * services, and the drop-down open flag. The constructor only creates the empty collection.
 * MainFilters and AdditionalFilters return null until a derived class assigns the views. Opening
 * the drop-down records an analytics feature event.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows.Data;
using Connecter.Input;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Services;
using Connecter.ViewModels;
using sybelio.Collections;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
    /// <summary>
    /// View Model base to rule the group of item filters: The main items filters, the secondary ones (right side) and the hex/search filter box
    /// </summary>
    internal class ItemsFiltersViewModelBase : BaseViewModel
    {
        /// <summary>
        /// The single source for both list views; readonly, so derived classes fill it in place
        /// rather than replacing it.
        /// </summary>
        protected readonly ObservableCollectionEx<ItemsFilterViewModelBase> mItemsFilters;
        protected ListCollectionView mMainItemsFiltersCollectionView;
        protected ListCollectionView mAdditionalItemsFiltersCollectionView;
        private bool mIsDropDownOpen;

        #region Properties

        internal IDispatcherService Dispatcher { get; private set; }

        internal IKeyboardService KeyboardService { get; private set; }

        public ICollectionView MainFilters { get { return mMainItemsFiltersCollectionView; } }

        public ICollectionView AdditionalFilters { get { return mAdditionalItemsFiltersCollectionView; } }

        public bool IsDropDownOpen
        {
            get { return mIsDropDownOpen; }
            set
            {
                // An equal value returns early, so no notification and no analytics event happen.
                if (mIsDropDownOpen == value) return;
                mIsDropDownOpen = value;
                OnPropertyChanged();

                OnIsDropDownOpenChanged(value);
            }
        }

        private void OnIsDropDownOpenChanged(bool newVal)
        {
            // Only the open transition is tracked; closing records nothing.
            if (newVal) Analytics.TrackFeature(Analytics.Features.UI_FilterDropDownOpen);
        }

        #endregion // Properties

        #region Constructor

        public ItemsFiltersViewModelBase(IDispatcherService dispatcher, IKeyboardService keyboardService)
        {
            Dispatcher = dispatcher;
            KeyboardService = keyboardService;
            mItemsFilters = new ObservableCollectionEx<ItemsFilterViewModelBase>();
        }

        #endregion // Constructor 
    }
}
