/*
 * Holds the gallery's sort state and compares gallery items with it. ItemsComparer is a shared
 * part that builds one sorter view model for each injected IItemsSorter, ordered by
 * OrderingPriority, after a search-relevance sorter that the collection view filter shows only in
 * search mode. A sorter asks to become current through Activate, which sets its own SortMode and
 * calls MakeCurrentSorter; that call deactivates the other sorters, sets a 1 or -1 result modifier
 * from the direction and raises RefreshNeeded. Comparison groups items by type when GroupByType is
 * on, then applies the current sorter's result times the modifier.
 */
using Connecter.Model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Windows.Data;
using sybelio;
using System.Collections.ObjectModel;

namespace Connecter.ViewModels
{
    abstract class ItemsSorterViewModelBase : BaseViewModel
    {
        protected readonly ItemsComparer mComparer;

        /// <summary>
        /// Three-state value bound to the UI, kept in step with SortMode by SetValueCore.
        /// </summary>
        bool? mValue = new Nullable<bool>();

        internal SortMode SortMode { get; private set; } = SortMode.None;

        public abstract int Compare(ISortableItem itemx, ISortableItem itemy);
        
        public virtual string DisplayName => "sorter";

        public bool? Value
        {
            get { return mValue; }
            set
            {
                Debug.WriteLine($"Activator.SetValue(): {value}");

                // A null value, such as the third state of a toggle, flips the direction:
                // Ascending goes to Descending, while Descending and None both go to Ascending.
                if (value.HasValue == false)
                {
                    if (this.SortMode == SortMode.Ascending)
                    {
                        Activate(SortMode.Descending);
                    }
                    else
                    {
                        Activate(SortMode.Ascending);
                    }
                }
                else
                {
                    // A set value only takes effect on the current sorter; a sorter that is not
                    // current is activated in ascending order whatever value was set.
                    if (mComparer.IsCurrentSorter(this))
                    {
                        Activate(value.ToSortMode());                        
                    }
                    else
                    {
                        // The current sorter wasn't this. Since this
                        // sorter got activated, it becomes the current
                        // sorter.
                        Activate(SortMode.Ascending);
                    }
                }
            }
        }

        public bool IsDescending => SortMode == SortMode.Descending;

        public ItemsSorterViewModelBase(ItemsComparer comparer)
        {
            mComparer = comparer;
        }

        /// <summary>
        /// Re-activates with the kept SortMode, or with Ascending when the sorter was deactivated,
        /// which happens to every sorter that loses the current role.
        /// </summary>
        public void Activate()
        {
            Debug.WriteLine($"ItemsSorter.Activate()");

            if (SortMode == SortMode.None)
            {
                // Activator without arguments 
                Activate(SortMode.Ascending);
            }
            else
            {
                mComparer.MakeCurrentSorter(this);
            }
        }

        /// <summary>
        /// Resets only this sorter's mode; the comparer's current sorter and modifier are left
        /// unchanged.
        /// </summary>
        public void Deactivate()
        {
            Debug.WriteLine($"ItemsSorter.Deactivate()");
            SetValueCore(SortMode.None);
        }

        /// <summary>
        /// SortMode is set before MakeCurrentSorter, which reads IsDescending to choose the result
        /// modifier.
        /// </summary>
        public void Activate(SortMode sortMode)
        {
            Debug.WriteLine($"ItemsSorter.Activate({sortMode})");
            SetValueCore(sortMode);
            mComparer.MakeCurrentSorter(this);
        }

        void SetValueCore(SortMode sortMode)
        {
            // Value is raised only on a real change, so repeated activation in the same mode
            // notifies nothing.
            if (sortMode != this.SortMode)
            {
                this.SortMode = sortMode;
                mValue = sortMode.ToNullableBool();
                OnPropertyChanged(nameof(Value));
            }
        }
    }

    class SearchRelevanceItemsSorterViewModel : ItemsSorterViewModelBase
    {        
        public override string DisplayName => "Relevance";

        public SearchRelevanceItemsSorterViewModel(ItemsComparer comparer) : base(comparer)
        {

        }

        public override int Compare(ISortableItem itemx, ISortableItem itemy)
        {
            // Higher relevance returns -1 and so sorts first before the modifier: relevances 0.8
            // and 0.3 give 0.5 and return -1. Differences that DoubleUtil.IsZero accepts count as
            // equal.
            float result = itemx.SearchRelevance - itemy.SearchRelevance;

            if (DoubleUtil.IsZero(result))
            {
                return 0;
            }

            if (result > 0)
            {
                return -1;
            }

            return 1;
        }
    }

    /// <summary>
    /// Adapts an injected IItemsSorter, taking both its display name and its comparison from it.
    /// </summary>
    class ItemsSorterViewModel : ItemsSorterViewModelBase
    {
        internal IItemsSorter Sorter { get; private set; }

        public override string DisplayName => Sorter.DisplayName;

        public ItemsSorterViewModel(IItemsSorter sorter, ItemsComparer comparer) : base(comparer)
        {
            Sorter = sorter;
        }

        public override int Compare(ISortableItem itemx, ISortableItem itemy)
        {
            return Sorter.Compare(itemx, itemy);
        }
        
    }

    /// <summary>
    /// This class will keep the sorters sorted in the order defined by the 
    /// <see cref="IOrderable.OrderingPriority"/> property of the injected 
    /// <see cref="IItemsSorter"/> implementations.
    /// </summary>
    [Export(typeof(ItemsComparer))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsSortingManager))]
    class ItemsComparer : IComparer, IItemsSortingManager
    {
        /// <summary>
        /// Either 1 or -1, multiplied into the current sorter's result; only SetIsInvertedCore
        /// changes it.
        /// </summary>
        int mResultModifier = 1;
        /// <summary>
        /// Sorter to resume when search mode ends; null when none was current.
        /// </summary>
        ItemsSorterViewModelBase mActiveSorterBeforeSearch;
        SearchRelevanceItemsSorterViewModel mSearchRelevanceItemsSorterVM = null;

        internal event EventHandler RefreshNeeded;

        public ObservableCollection<ItemsSorterViewModelBase> ItemsSorters { get; private set; }

        public ListCollectionView ItemsSortersCollectionView { get; private set; }

        bool mIsInSearchMode = false;

        /// <summary>
        /// The backing field is set before the change handler runs, so the view filter and
        /// MakeCurrentSorter already see the new mode.
        /// </summary>
        internal bool IsInSearchMode
        {
            get { return mIsInSearchMode; }
            set
            {
                if (mIsInSearchMode == value)
                {
                    return;
                }

                mIsInSearchMode = value;
                OnIsInSearchModeChanged(value);
            }
        }

        void OnIsInSearchModeChanged(bool newValue)
        {
            // Refreshing first re-applies the filter, showing the relevance sorter on entry and
            // hiding it on exit.
            ItemsSortersCollectionView.Refresh();

            if (newValue)
            {
                // Save the current sorter so that when the search 
                // mode is exited, this sorter can be resumed 
                // automatically.
                mActiveSorterBeforeSearch = ItemsSortersCollectionView.CurrentItem as ItemsSorterViewModelBase;

                // Natural sorting (alphabetical) puts the closest matches at the 
                // start of the collection so, it's counter-intuitive to view them
                // in descending order. Sorting by relevance in ascending order 
                // puts the closest matches at the end of the collection. But, this 
                // it makes more sense put them at the beginning of the collection
                // so that the user can see them first. Hence, descending order
                // for the sort relevance.
                mSearchRelevanceItemsSorterVM.Activate(SortMode.Descending);
            }
            else
            {
                if (mActiveSorterBeforeSearch != null)
                {
                    // Activating relevance deactivated this sorter, so its mode is usually None
                    // and Activate() resumes it in ascending order.
                    mActiveSorterBeforeSearch.Activate();
                    mActiveSorterBeforeSearch = null;
                }
                else
                {
                    // If no sorter had been active before the search mode was activated,
                    // choose the first one (which is "name") as the current sorter 
                    // (i.e. the default sorter).
                    ItemsSortersCollectionView.MoveCurrentToFirst();
                }
            }
        }

        bool mGroupByType = false;
        public bool GroupByType
        {
            get { return mGroupByType; }
            set
            {               
                if (mGroupByType == value)
                {
                    return;
                }

                // Any change in grouping requests a re-sort through RefreshNeeded.
                mGroupByType = value;
                OnRefreshNeeded();
            }
        }

        bool mIsInverted = false;
        internal bool IsInverted
        {
            get { return mIsInverted; }
            set
            {
                if (mIsInverted == value)
                {
                    return;
                }

                SetIsInvertedCore(value);
                OnRefreshNeeded();
            }
        }

        void SetIsInvertedCore(bool newVal)
        {
            mIsInverted = newVal;
            // Example: when inverted, the modifier is -1, so a sorter result of -1 (x first)
            // becomes 1 (y first).
            mResultModifier = mIsInverted ? -1 : 1;
        }

        ItemsSorterViewModelBase mCurrentSorter;

        // This is the sorter that was most recently requested to be activated
        // using the UI.
        public ItemsSorterViewModelBase CurrentSorter
        {
            get => mCurrentSorter;
            // Assigning also selects the sorter in the view, resets every other sorter to None and
            // refreshes the view so bound displays update; it leaves the modifier as it was.
            private set
            {
                mCurrentSorter = value;
                ItemsSortersCollectionView.MoveCurrentTo(mCurrentSorter);

                // Deactivate all sorters other than the current one.
                foreach (var s in ItemsSorters)
                {
                    if (s != mCurrentSorter)
                    {
                        s.Deactivate();
                    }
                }

                ItemsSortersCollectionView.Refresh();
            }
        }

        #region Constructor

        [ImportingConstructor]
        public ItemsComparer([ImportMany] IEnumerable<IItemsSorter> itemsSorters)
        {
            // The relevance sorter is added at index 0, ahead of the injected sorters, which are
            // added in ascending OrderingPriority.
            mSearchRelevanceItemsSorterVM = new SearchRelevanceItemsSorterViewModel(this);

            ItemsSorters = new ObservableCollection<ItemsSorterViewModelBase>();
            ItemsSorters.Add(mSearchRelevanceItemsSorterVM);

            var sorters = from s in itemsSorters
                          orderby s.OrderingPriority
                          select new ItemsSorterViewModel(s, this);           
            foreach (var s in sorters)
            {
                ItemsSorters.Add(s);
            }

            ItemsSortersCollectionView = new ListCollectionView(ItemsSorters);
            // The filter is set before a current sorter is chosen; outside search mode it hides
            // the relevance sorter.
            ItemsSortersCollectionView.Filter = IsSorterAvailable;

            // With at least one injected sorter, index 1 holds the one with the lowest
            // OrderingPriority and it becomes current; with none, relevance does. The setter is
            // used directly, so the chosen sorter keeps SortMode None and the modifier stays 1.
            if (ItemsSorters.Count > 1)
            {
                CurrentSorter = ItemsSorters[1];
            }
            else
            {
                CurrentSorter = mSearchRelevanceItemsSorterVM;
            }
        }

        #endregion
        #region IItemsSortingManager implementation

        /// <summary>
        /// Snapshot of the current sorter's display name and mode, or an empty name with None when
        /// there is no current sorter.
        /// </summary>
        SorterState IItemsSortingManager.ActiveSorterState => CurrentSorter != null ? new SorterState(CurrentSorter.DisplayName, CurrentSorter.SortMode) : new SorterState(string.Empty, SortMode.None);

        void IItemsSortingManager.ActivateSorter(SorterState sorterState)
        {
            // Sorters are matched by DisplayName against the state's ID; the first match wins and
            // an unknown name is ignored. Activation still goes through MakeCurrentSorter, so
            // relevance is refused outside search mode.
            ItemsSorterViewModelBase sorterVM = ItemsSorters.FirstOrDefault(s => s.DisplayName == sorterState.ID);
            if (sorterVM != null)
            {
                sorterVM.Activate(sorterState.SortMode);
            }
        }

        #endregion
        #region IComparer implementation

        int IComparer.Compare(object x, object y)
        {
            // Non-null arguments of any other type throw InvalidCastException.
            var itemx = (GalleryItemViewModelBase)x;
            var itemy = (GalleryItemViewModelBase)y;

            int typeComparison = CompareByType(itemx, itemy);
            if (typeComparison != 0)
            {
                return typeComparison;
            }

            // The modifier applies only to the sorter result, so inverting reverses the order
            // within a type group but keeps the order of the groups.
            return CurrentSorter.Compare(itemx, itemy) * mResultModifier;
        }

        #endregion
        #region Internal methods
  
        internal bool IsCurrentSorter(ItemsSorterViewModelBase requestingVM)
        {
            return object.Equals(CurrentSorter, requestingVM);
        }

        internal void MakeCurrentSorter(ItemsSorterViewModelBase requestingVM)
        {
            // Requests from a sorter the filter hides, meaning the relevance sorter outside search
            // mode, are ignored.
            if (!IsSorterAvailable(requestingVM))
            {
                return;
            }

            if (IsCurrentSorter(requestingVM))
            {
                // True when the inversion disagrees with the direction, as with a descending
                // sorter while IsInverted is false, or an ascending or None one while it is true;
                // only then are the modifier and a refresh updated.
                if (requestingVM.IsDescending == !this.IsInverted)
                {
                    SetIsInvertedCore(requestingVM.IsDescending);
                    OnRefreshNeeded();
                }
            }
            else
            {
                // The setter deactivates the other sorters before the modifier is taken from this
                // one.
                CurrentSorter = requestingVM;
                SetIsInvertedCore(requestingVM.IsDescending);

                ItemsSortersCollectionView.MoveCurrentTo(requestingVM);
                OnRefreshNeeded();
            }

        }

        #endregion
        #region Private methods

        int CompareByType(GalleryItemViewModelBase itemx, GalleryItemViewModelBase itemy)
        {
            if (!GroupByType)
            {
                return 0;
            }
                        
            int xType = GetTypeIndex(itemx);
            int yType = GetTypeIndex(itemy);

            // The higher type index sorts first: x at 7 and y at 1 give 1 - 7 = -6, which puts x
            // before y.
            int result = yType - xType;            
            if (result != 0)
            {
                return result;
            }

            // Items with the same index are ordered by extension, ignoring case; a null or empty
            // extension is treated as "zzz", so it follows most extensions.
            string xName = !string.IsNullOrEmpty(itemx.Extension) ? itemx.Extension : "zzz";
            string yName = !string.IsNullOrEmpty(itemy.Extension) ? itemy.Extension : "zzz";
            return string.Compare(xName, yName, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Stack items rank above all others, at 7, or at 6 when they hold mixed item types. Other
        /// items map ItemTypeId 5, 1, 2 and 3 to 5, 4, 3 and 2, and any other id to 1.
        /// </summary>
        int GetTypeIndex(GalleryItemViewModelBase item)
        {
            if (item.ViewType == GalleryItemViewType.Stack)
            {
                // This is an expanded item (e.g. an archive) so 
                // it will be treated as a folder.
                if (item.ContainsMixedItemTypes)
                {
                    return 6;
                }

                return 7;
            }

            ushort itemTypeId = item.ItemTypeId;

            if (itemTypeId == 5)
            {
                return 5;
            }

            if (itemTypeId == 1)
            {
                return 4;
            }

            if (itemTypeId == 2)
            {
                return 3;
            }

            if (itemTypeId == 3)
            {
                return 2;
            }

            return 1;
        }

        bool IsSorterAvailable(object sorterVM)
        {
            // Every sorter is available in search mode; otherwise only sorters that wrap an
            // injected IItemsSorter are.
            return mIsInSearchMode || sorterVM is ItemsSorterViewModel;
        }

        #endregion

        /// <summary>
        /// Signals that the ordering rules changed; it is raised for grouping, inversion and
        /// current-sorter changes.
        /// </summary>
        void OnRefreshNeeded()
        {
            RefreshNeeded.Raise(this);
        }
    }
}
