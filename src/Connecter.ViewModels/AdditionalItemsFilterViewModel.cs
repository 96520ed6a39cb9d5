/*
 * Drives an items filter through a three-state cycle of active, inverted-active and inactive,
 * picked by keyboard modifiers whenever the view sets IsActive. mState is the view model's copy of
 * that cycle. UpdateFilterState pushes it to the filter, and UpdateStateFromFilter reads it back
 * when the filter reports a change outside a guarded update. Entry view models also call in, so
 * that the first active entry can switch the filter on and the last one can switch it off again.
 */
using System.Linq;
using Connecter.Input;
using Connecter.Model;
using System.ComponentModel;

namespace Connecter.ViewModels
{
    internal class AdditionalItemsFilterViewModel : DynamicItemsFilterViewModelBase
    {
        /// <summary>
        /// Marks the span in which UpdateFilterState is changing the filter itself, so that the
        /// property-changed handler does not copy a half-applied filter back into mState.
        /// </summary>
        private readonly EventCascadeGuard mFilterPropertyChangedGuard;

        /// <summary>
        /// The values run consecutively from zero. SwithToNextState and SwithToPrevState rely on
        /// this to cycle with modulo arithmetic over Inactive + 1 states.
        /// </summary>
        private enum State
        {
            Active = 0,
            InvertedActive = Active + 1,
            Inactive = InvertedActive + 1
        }

        private State mState;
        /// <summary>
        /// Set only when EntryActivated turned the filter on, so EntryDeactivated switches off only
        /// a filter that an entry switched on.
        /// </summary>
        private bool mIsFilterActivatedFromEntry;

        public DynamicFiltersCollectionViewModel DynamicFiltersCollectionViewModel { get; private set; }

        public override bool IsActive
        {
            get
            {
                return base.IsActive;
            }
            // The assigned value is not used. Without Control the state steps forward, with
            // Control alone it steps back, and with Control and Shift every filter in the group is
            // reset.
            set
            {
                switch (KeyboardService.IsControlActive())
                {
                    case false:
                        SwithToNextState();
                        break;
                    case true when !KeyboardService.IsShiftActive():
                        SwithToPrevState();
                        break;
                    case true when KeyboardService.IsShiftActive():
                        Filter.Group.ResetAllFilters();
                        break;
                }
            }
        }

        /// <summary>
        /// Unlike the base rule, the button is hidden whenever the filter is inverted, and it does
        /// not depend on IsActive or IsDropDownOpen.
        /// </summary>
        public override bool IsDropDownButtonVisible => !IsInverted && mDynamicEntries.Any(e => e.IsVisible);

        /// <summary>
        /// True when every valid entry of this filter is active and no entry of any filter in
        /// DynamicFiltersCollectionViewModel is active.
        /// </summary>
        public bool IsFilterInDefaultState
        {
            get
            {
                foreach (var entry in DynamicFilter.DynamicEntries.Where(e => e.IsValid))
                    if (!entry.IsActive)
                        return false;
                foreach (var dynFilter in DynamicFiltersCollectionViewModel.DynamicFiltersInternal)
                    foreach (var item in ((IDynamicItemsFilterPlugin)dynFilter.Filter).DynamicEntries)
                        if (item.IsActive)
                            return false;
                return true;
            }
        }

        public AdditionalItemsFilterViewModel(IDynamicItemsFilterPlugin filter, ItemsFiltersViewModelBase containingVM)
            : base(filter, containingVM)
        {
            DynamicFiltersCollectionViewModel = new DynamicFiltersCollectionViewModel(containingVM, System.Linq.Enumerable.Empty<IDynamicItemsFilterPlugin>());
            mFilterPropertyChangedGuard = new EventCascadeGuard();
            UpdateStateFromFilter();
        }

        internal override void EntryActivated(DynamicFilterEntryViewModel vm)
        {
            if (!DynamicFilter.IsActive)
            {
                DynamicFilter.Activate();
                mIsFilterActivatedFromEntry = true;
            }
        }

        internal override void EntryDeactivated(DynamicFilterEntryViewModel vm)
        {
            // The filter is deactivated and the flag cleared only after the last active entry goes
            // off.
            if (mIsFilterActivatedFromEntry)
            {
                if (!DynamicFilter.DynamicEntries.Any(e => e.IsActive))
                {
                    mIsFilterActivatedFromEntry = false;
                    DynamicFilter.Deactivate();
                }
            }
        }

        protected override void OnFilterIsActiveChanged()
        {
            base.OnFilterIsActiveChanged();
            // If the filter is turned off some other way, the flag is dropped so that a later
            // entry deactivation does not act on a filter reactivated elsewhere.
            if (IsActive == false && mIsFilterActivatedFromEntry)
                mIsFilterActivatedFromEntry = false;
        }

        private void SwithToNextState()
        {
            // For example, from InvertedActive (1) the next state is (1 + 1) % 3 = 2, Inactive,
            // and from Inactive it wraps to (2 + 1) % 3 = 0, Active.
            int nextState = ((int)mState + 1) % (int)(State.Inactive + 1);
            mState = (State)nextState;
            UpdateFilterState();
        }

        private void SwithToPrevState()
        {
            // Adding the state count before subtracting keeps the dividend non-negative, because
            // C# % keeps a negative dividend's sign. From Active (0) this gives (0 + 3 - 1) % 3 =
            // 2, Inactive.
            int prevState = ((int)mState + (int)(State.Inactive + 1) - 1) % (int)(State.Inactive + 1);
            mState = (State)prevState;
            UpdateFilterState();
        }

        private void UpdateStateFromFilter()
        {
            if (!Filter.IsActive)
                mState = State.Inactive;
            else if (Filter.IsInverted)
                mState = State.InvertedActive;
            else
                mState = State.Active;
        }

        private void UpdateFilterState()
        {
            mFilterPropertyChangedGuard.ActivateFor(() =>
            {
                // Each case sets IsInverted before calling Activate or Deactivate. It sets
                // base.IsActive directly because the overridden setter would start another state
                // step.
                switch (mState)
                {
                    case State.Active:
                        Filter.IsInverted = false;
                        Filter.Activate();
                        base.IsActive = true;
                        break;
                    case State.Inactive:
                        Filter.IsInverted = false;
                        Filter.Deactivate();
                        base.IsActive = false;
                        break;
                    case State.InvertedActive:
                        Filter.IsInverted = true;
                        Filter.Activate();
                        base.IsActive = true;
                        break;
                }
                OnPropertyChanged(nameof(IsDropDownButtonVisible));
            }, null);
        }

        private void RefreshDisplayName()
        {
            DisplayName = Filter.ItemsCount.ToString();
        }

        protected override void OnFilterPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            base.OnFilterPropertyChangedEventHandler(sender, e);

            if (e.PropertyName == nameof(Filter.ItemsCount))
                RefreshDisplayName();

            // mState is read back from the filter only when the change did not come from
            // UpdateFilterState's own guarded block.
            if (!mFilterPropertyChangedGuard.IsActive)
                UpdateStateFromFilter();
        }
    }
}
