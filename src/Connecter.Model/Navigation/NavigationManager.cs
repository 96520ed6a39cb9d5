/*
 * Records back/forward navigation history by listening to the current-state service. Each atomic
 * state change, and each entry into or exit from repository, web-product or tag search mode, goes
 * through ProcessChange, which either advances the history or inserts a new action built by that
 * handler's factory. NavigateForward and NavigateBackward move through the same history. After
 * every history change, Update recomputes the two availability flags, which raise their events
 * only when a value actually flips. The history size is read from settings once, when MEF creates
 * the single shared instance.
 */
using System;
using System.ComponentModel.Composition;
using Connecter.Model.Web;

namespace Connecter.Model.Navigation
{
    [Export(typeof(INavigationManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class NavigationManager : INavigationManager
    {
        private readonly ISettingsManager mSettingsManager;
        private readonly ICurrentStateService mCurrentStateService;
        private readonly IRepositoriesManager mRepositoriesManager;
        private readonly IDCWebAccountManager mDCWebAccountsManager;
        private readonly NavigationActionsHistory mActionsHistory;

        private bool mCanNavigateForward;
        private bool mCanNavigateBackward;

        public bool CanNavigateForward
        {
            get
            {
                return mCanNavigateForward;
            }
            private set
            {
                // Assigning the same value returns early, so listeners hear only real transitions,
                // for example from false to true.
                if (mCanNavigateForward == value)
                {
                    return;
                }

                mCanNavigateForward = value;

                OnCanNavigateForwardChanged();
            }
        }

        public bool CanNavigateBackward
        {
            get
            {
                return mCanNavigateBackward;
            }
            private set
            {
                if (mCanNavigateBackward == value)
                {
                    return;
                }

                mCanNavigateBackward = value;
                OnCanNavigateBackwardChanged();
            }
        }

        [ImportingConstructor]
        public NavigationManager(ISettingsManager settingsManager, ICurrentStateService stateService, IRepositoriesManager repositoriesManager, IDCWebAccountManager dcWebAccountManager)
        {
            mSettingsManager = settingsManager;
            mCurrentStateService = stateService;
            mDCWebAccountsManager = dcWebAccountManager;
            mRepositoriesManager = repositoriesManager;
            // The limit is taken once here, so a later change to the setting does not resize this
            // history.
            mActionsHistory = new NavigationActionsHistory(mSettingsManager.MaxNavigationActionsCount);

            mCurrentStateService.CurrentAtomicStateChangeStarted += OnStateServiceAtomicStateChangeStartedEventHandler;
            mCurrentStateService.CurrentAtomicStateChanged += OnStateServiceAtomicStateChangedEventHandler;

            mCurrentStateService.WebProductsSearchModeEntered += OnStateServiceWebProductsSearchModeEnteredEventHandler;
            mCurrentStateService.WebProductsSearchModeExited += OnStateServiceWebProductsSearchModeExitedEventHandler;

            mCurrentStateService.RepositoriesSearchModeEntered += OnStateServiceRepositoriesSearchModeEnteredEventHandler;
            mCurrentStateService.RepositoriesSearchModeExited += OnStateServiceRepositoriesSearchModeExitedEventHandler;

            mCurrentStateService.TagsSearchModeEntered += OnStateServiceTagsSearchModeEnteredEventHandler;
            mCurrentStateService.TagsSearchModeExited += OnStateServiceTagsSearchModeExitedEventHandler;
        }

        public bool NavigateForward()
        {
            // Both directions are reported under one analytics feature.
            Analytics.TrackFeature(Analytics.Features.General_BackwardForwardNavigation);
            // The history's own success value is returned as is, and the flags are refreshed
            // whether or not the move succeeded.
            var result = mActionsHistory.MoveForward();
            Update();
            return result;
        }

        public bool NavigateBackward()
        {
            Analytics.TrackFeature(Analytics.Features.General_BackwardForwardNavigation);
            var result = mActionsHistory.MoveBackward();
            Update();
            return result;
        }

        private void Update()
        {
            CanNavigateForward = mActionsHistory.HasNextAction;
            CanNavigateBackward = mActionsHistory.HasPrevAction;
        }

        private void ProcessChange(Func<INavigationAction> createAction)
        {
            // While the current action reports that it is executing, incoming changes are dropped.
            // State changes raised by replaying that action therefore are not recorded as new
            // history entries.
            if (mActionsHistory.HasCurrentAction && mActionsHistory.CurrentAction.IsExecuting) return;
            // If the state service is already in the state of the next entry, for example after
            // going back and then repeating the same step by hand, the history steps onto that
            // existing entry instead of adding a duplicate.
            if (mActionsHistory.HasNextAction && mActionsHistory.NextAction.IsStateServiceInThisActionState())
            {
                mActionsHistory.SetNextActionAsCurrent();
            }
            else
            {
                // The factory runs only on this path, so an action object is built only when a new
                // entry is really inserted.
                mActionsHistory.InsertAction(createAction());
            }

            // Update actions availability
            Update();
        }

        // Events.

        public event EventHandler CanNavigateForwardChanged;
        /// <summary>
        /// The null-conditional Invoke makes raising the event a no-op when nobody is subscribed.
        /// </summary>
        private void OnCanNavigateForwardChanged() => CanNavigateForwardChanged?.Invoke(this, System.EventArgs.Empty);
        public event EventHandler CanNavigateBackwardChanged;
        private void OnCanNavigateBackwardChanged() => CanNavigateBackwardChanged?.Invoke(this, System.EventArgs.Empty);

        /// <summary>
        /// This runs before the state changes, so the action being left is told first.
        /// CurrentAction is null when nothing has been recorded yet.
        /// </summary>
        private void OnStateServiceAtomicStateChangeStartedEventHandler(object sender, AtomicStateChangeStartedEventArgs e)
        {
            var action = mActionsHistory.CurrentAction;
            if (action != null)
                action.OnNavigatedFrom();
        }

        private void OnStateServiceAtomicStateChangedEventHandler(object sender, AtomicStateChangedEventArgs e)
        {
            // The lambda captures e.NewAtomicState, so the recorded action keeps the state that
            // this event reported.
            ProcessChange(() => new AtomicStateNavigationAction(mCurrentStateService, mSettingsManager, mRepositoriesManager, mDCWebAccountsManager, e.NewAtomicState));
        }

        private void OnStateServiceRepositoriesSearchModeEnteredEventHandler(object sender, EventArgs e)
        {
            // Each search-mode handler follows the same pattern, differing only in which action
            // type its factory creates.
            ProcessChange(() => new RepositorySearchModeEnteredNavigationAction(mCurrentStateService));
        }

        private void OnStateServiceRepositoriesSearchModeExitedEventHandler(object sender, EventArgs e)
        {
            ProcessChange(() => new RepositorySearchModeExitedNavigationAction(mCurrentStateService));
        }

        private void OnStateServiceWebProductsSearchModeEnteredEventHandler(object sender, EventArgs e)
        {
            ProcessChange(() => new WebProductsSearchModeEnteredNavigationAction(mCurrentStateService));
        }

        private void OnStateServiceWebProductsSearchModeExitedEventHandler(object sender, EventArgs e)
        {
            ProcessChange(() => new WebProductsSearchModeExitedNavigationAction(mCurrentStateService));
        }

        private void OnStateServiceTagsSearchModeEnteredEventHandler(object sender, EventArgs e)
        {
            ProcessChange(() => new TagsSearchModeEnteredNavigationAction(mCurrentStateService));
        }

        private void OnStateServiceTagsSearchModeExitedEventHandler(object sender, EventArgs e)
        {
            ProcessChange(() => new TagsSearchModeExitedNavigationAction(mCurrentStateService));
        }
    }
}
