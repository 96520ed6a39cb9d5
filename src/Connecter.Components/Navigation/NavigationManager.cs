/*
 * Keeps a back/forward history of navigation actions that follow the current state service. The
 * constructor subscribes to the service's atomic-state and search-mode events. Each change event
 * passes through ProcessChange, which either moves onto a matching next entry or inserts a freshly
 * built action. NavigateForward and NavigateBackward move within the history. After each move or
 * recorded change, Update copies the history's next/previous availability into the two properties,
 * whose setters raise change events only when the value flips. The history is created once with
 * the settings manager's MaxNavigationActionsCount.
 */
using System;
using System.ComponentModel.Composition;
using Connecter;
using Connecter.Model;
using Connecter.Model.Items;
using Connecter.Model.Web;

namespace Connecter.Components.Navigation
{
    /// <summary>
    /// Exported to MEF as one shared INavigationManager, so every importer from the same container
    /// sees the same history and the same subscriptions to the state service.
    /// </summary>
    [Export(typeof(INavigationManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class NavigationManager : INavigationManager
    {
        #region Fields

        private readonly ISettingsManager mSettingsManager;
        private readonly ICurrentStateService mCurrentStateService;
        private readonly IDCWebAccountManager mDCWebAccountsManager;
        private readonly IRootTagsContainer mRootTagsContainer;
        private readonly IRootRepositoriesContainer mRootRepositoriesContainer;
        private readonly IItemCollectionsContainer mItemsCollectionsContainer;
        /// <summary>
        /// Built once in the constructor from the settings' maximum action count, and read by every
        /// handler and navigation call below.
        /// </summary>
        private readonly NavigationActionsHistory mActionsHistory;
        /// <summary>
        /// Cached copies of the history's availability, written only by Update, so the setters can
        /// tell whether a change event is due.
        /// </summary>
        private bool mCanNavigateForward;
        private bool mCanNavigateBackward;

        #endregion

        #region Events

        public event EventHandler CanNavigateForwardChanged;
        public event EventHandler CanNavigateBackwardChanged;

        #endregion

        #region Properties

        public bool CanNavigateForward
        {
            get { return mCanNavigateForward; }
            private set 
            {
                // Equal values return early, so repeated Update calls raise nothing when
                // availability stays the same, e.g. true then true after two forward steps.
                if (mCanNavigateForward == value)
                    return;

                mCanNavigateForward = value;
                RaiseCanNavigateForward();
            }
        }
        public bool CanNavigateBackward
        {
            get { return mCanNavigateBackward; }
            private set 
            {  
                // Same guard as the forward setter: no event unless the value actually changes.
                if (mCanNavigateBackward == value)
                    return;

                mCanNavigateBackward = value;
                RaiseCanNavigateBackward();
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// MEF calls this constructor and supplies every dependency; the containers and account
        /// manager are only stored here and later handed to each AtomicStateNavigationAction.
        /// </summary>
        [ImportingConstructor]
        public NavigationManager(ISettingsManager settingsManager, ICurrentStateService stateService, IRootTagsContainer rootTagsContainer, IDCWebAccountManager dcWebAccountManager, IRootRepositoriesContainer rootRepositoriesContainer, IItemCollectionsContainer itemsCollectionsContainer)
        {
            mSettingsManager = settingsManager;
            mCurrentStateService = stateService;
            mRootTagsContainer = rootTagsContainer;
            mDCWebAccountsManager = dcWebAccountManager;
            mRootRepositoriesContainer = rootRepositoriesContainer;
            mItemsCollectionsContainer = itemsCollectionsContainer;
            // The history must exist before the subscriptions below, because every handler reads
            // it.
            mActionsHistory = new NavigationActionsHistory(mSettingsManager.MaxNavigationActionsCount);

            // The started event lets the current action react before the state changes; the
            // changed event and the six search-mode events each record a step through
            // ProcessChange.
            mCurrentStateService.CurrentAtomicStateChangeStarted += OnStateServiceAtomicStateChangeStartedEventHandler;
            mCurrentStateService.CurrentAtomicStateChanged += OnStateServiceAtomicStateChangedEventHandler;
            mCurrentStateService.WebProductsSearchModeEntered += OnStateServiceWebProductsSearchModeEnteredEventHandler;
            mCurrentStateService.WebProductsSearchModeExited += OnStateServiceWebProductsSearchModeExitedEventHandler;
            mCurrentStateService.RepositoriesSearchModeEntered += OnStateServiceRepositoriesSearchModeEnteredEventHandler;
            mCurrentStateService.RepositoriesSearchModeExited += OnStateServiceRepositoriesSearchModeExitedEventHandler;
            mCurrentStateService.TagsSearchModeEntered += OnStateServiceTagsSearchModeEnteredEventHandler;
            mCurrentStateService.TagsSearchModeExited += OnStateServiceTagsSearchModeExitedEventHandler;
        }

        #endregion

        #region INavigationManager Members

        public bool NavigateForward()
        {
            // Tracking happens before the move, so the call is recorded even when the history has
            // no forward entry.
            Analytics.TrackFeature(Connecter.Analytics.Features.General_BackwardForwardNavigation);

            // The history's result is returned unchanged; Update runs either way so both flags
            // match the history's position.
            var result = mActionsHistory.MoveForward();
            Update();
            return result;
        }

        public bool NavigateBackward()
        {
            Analytics.TrackFeature(Connecter.Analytics.Features.General_BackwardForwardNavigation);

            // Mirrors NavigateForward, including tracking under the same feature identifier.
            var result = mActionsHistory.MoveBackward();
            Update();
            return result;
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Refreshes both flags from the history so listeners of the two events see the current
        /// position.
        /// </summary>
        private void Update()
        {
            CanNavigateForward = mActionsHistory.HasNextAction;
            CanNavigateBackward = mActionsHistory.HasPrevAction;
        }

        private void ProcessChange(Func<INavigationAction> createAction)
        {
            // Changes that arrive while the current action is executing are treated as that
            // action's own effect and ignored, rather than recorded as a new step.
            if (mActionsHistory.HasCurrentAction && mActionsHistory.CurrentAction.IsExecuting)
                return;

            // If the state service already sits in the next entry's state (e.g. the same search
            // string that the forward entry holds), that entry becomes current without being
            // executed again, avoiding a duplicate entry.
            if (mActionsHistory.HasNextAction && mActionsHistory.NextAction.IsStateServiceInThisActionState())
            {
                mActionsHistory.SetNextActionAsCurrentWithoutExecutingIt();
            }
            else
            {
                // The factory is invoked only here, after the state has changed, so the new action
                // snapshots the state as it is now, such as the search string just entered.
                mActionsHistory.InsertAction(createAction());
            }
            // Skipped on the executing guard above; there the flags are refreshed by the
            // NavigateForward or NavigateBackward call that started the action.
            Update();
        }

        private void RaiseCanNavigateForward()
        {
            var handler = CanNavigateForwardChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void RaiseCanNavigateBackward()
        {
            var handler = CanNavigateBackwardChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Runs before the atomic state changes so the action being left can react through
        /// OnNavigatedFrom; the null check covers an empty history.
        /// </summary>
        private void OnStateServiceAtomicStateChangeStartedEventHandler(object sender, AtomicStateChangeStartedEventArgs e)
        {
            var currentAction = mActionsHistory.CurrentAction;
            if (currentAction != null)
                currentAction.OnNavigatedFrom();
        }

        private void OnStateServiceAtomicStateChangedEventHandler(object sender, AtomicStateChangedEventArgs e)
        {
            // The lambda captures e, so the action is built with the new atomic state only if
            // ProcessChange decides to insert one.
            ProcessChange(() => new AtomicStateNavigationAction(mCurrentStateService, mSettingsManager, mRootTagsContainer, mRootRepositoriesContainer, mItemsCollectionsContainer, mDCWebAccountsManager, e.NewAtomicState));
        }

        private void OnStateServiceRepositoriesSearchModeEnteredEventHandler(object sender, EventArgs e)
        {
            // The search-mode handlers differ only in which action type the factory builds, with
            // one entered and one exited action for each of repositories, web products and tags.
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
        #endregion
    }
}
