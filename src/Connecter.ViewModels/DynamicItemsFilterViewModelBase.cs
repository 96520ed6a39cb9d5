/*
 * Mirrors a dynamic filter's entries as DynamicFilterEntryViewModel objects in an observable
 * collection, which the view sees through a ListCollectionView sorted by ordering priority. The
 * constructor copies the current entries and subscribes to EntriesChanged. That handler adds,
 * removes or clears view models, then refreshes the drop-down state. OnDispose unsubscribes and
 * disposes every entry view model. Derived classes hook in through EntryActivated,
 * EntryDeactivated, OnEntriesChanged and OnEntryVisibilityChanged.
 */
using System.Windows.Data;
using Connecter.Services;
using Connecter.Input;
using sybelio.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using Connecter.Model;
using System.Linq;

namespace Connecter.ViewModels
{
    internal abstract class DynamicItemsFilterViewModelBase : ItemsFilterViewModelBase
    {
        protected readonly ObservableCollectionEx<DynamicFilterEntryViewModel> mDynamicEntries;
        private ListCollectionView mDynamicEntriesCollectionView;

        internal IDispatcherService Dispatcher => mContainingVM.Dispatcher;

        internal IKeyboardService KeyboardService => mContainingVM.KeyboardService;
        internal IDynamicItemsFilterPlugin DynamicFilter { get; private set; }

        public string DropDownTitle => DynamicFilter.DynamicEntriesDisplayName;

        public ICollectionView DynamicEntries => mDynamicEntriesCollectionView;

        /// <summary>
        /// Shows the button only while the drop-down is closed, the filter is active and at least
        /// one entry is visible. Changes to the drop-down, the active state or the entries each
        /// raise this notification through DropDownVisibilityChanged.
        /// </summary>
        public virtual bool IsDropDownButtonVisible => !IsDropDownOpen && mDynamicEntries.Any(e => e.IsVisible) && IsActive;

        public DynamicItemsFilterViewModelBase(IDynamicItemsFilterPlugin filter, ItemsFiltersViewModelBase containingVM)
            : base(filter, containingVM)
        {
            DynamicFilter = filter;
            DynamicFilter.EntriesChanged += OnFilterEntriesChangedEventHandler;
            mDynamicEntries = new ObservableCollectionEx<DynamicFilterEntryViewModel>();
            mDynamicEntriesCollectionView = new ListCollectionView(mDynamicEntries);
            // CustomSort orders the view without reordering mDynamicEntries, so the
            // entries-changed handler can add and remove view models in any order.
            mDynamicEntriesCollectionView.CustomSort = new ByOrderingPriorityItemsFiltersComparer();

            foreach (var vm in DynamicFilter.DynamicEntries.Select(e => new DynamicFilterEntryViewModel(e, this)))
                mDynamicEntries.Add(vm);
        }

        internal void EntryVisibilityChanged(DynamicFilterEntryViewModel vm)
        {
            RefreshAvailableEntries();
            OnEntryVisibilityChanged(vm);
        }

        internal virtual void EntryActivated(DynamicFilterEntryViewModel vm) { }
        internal virtual void EntryDeactivated(DynamicFilterEntryViewModel vm) { }

        private void RefreshAvailableEntries()
        {
            // Closes an open drop-down once no entry is visible, so an empty list is not left
            // showing.
            if (IsDropDownOpen && !mDynamicEntries.Any(e => e.IsVisible))
                IsDropDownOpen = false;
            DropDownVisibilityChanged();
        }

        private void DropDownVisibilityChanged()
        {
            OnPropertyChanged(nameof(IsDropDownButtonVisible));
        }

        protected virtual void OnEntriesChanged() { }

        protected override void OnIsDropDownOpenChanged()
        {
            base.OnIsDropDownOpenChanged();
            DropDownVisibilityChanged();
        }

        protected override void OnFilterIsActiveChanged()
        {
            base.OnFilterIsActiveChanged();
            DropDownVisibilityChanged();
        }

        protected virtual void OnEntryVisibilityChanged(DynamicFilterEntryViewModel vm) { }

        private void OnFilterEntriesChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    var newEntries = e.NewItems.Cast<IDynamicFilterPluginEntry>()
                                                         .Select(entry => new DynamicFilterEntryViewModel(entry, this));
                    foreach (var vm in newEntries)
                        mDynamicEntries.Add(vm);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // The old plugin entries go into a set, so each view model can be matched by
                    // its Entry. ToArray copies the matches first, because removing items while
                    // enumerating mDynamicEntries would throw.
                    var oldEntries = new System.Collections.Generic.HashSet<IDynamicFilterPluginEntry>(e.OldItems.Cast<IDynamicFilterPluginEntry>());
                    var entriesToRemove = mDynamicEntries.Where(vm => oldEntries.Contains(vm.Entry)).ToArray();
                    foreach (var vm in entriesToRemove)
                    {
                        vm.Dispose();
                        mDynamicEntries.Remove(vm);
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    // Reset disposes and removes every view model, working from a copied array.
                    // Nothing is re-added from the filter here.
                    var allEntries = mDynamicEntries.ToArray();
                    foreach (var vm in allEntries)
                    {
                        vm.Dispose();
                        mDynamicEntries.Remove(vm);
                    }
                    break;
            }
            // Runs for every action, including Replace and Move, which change no view models.
            RefreshAvailableEntries();
            OnEntriesChanged();
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            // Unsubscribing drops the filter's reference to this view model. The entry view models
            // are then disposed, but the collection itself is not cleared.
            DynamicFilter.EntriesChanged -= OnFilterEntriesChangedEventHandler;
            foreach (var item in mDynamicEntries)
                item.Dispose();
        }
    }
}
