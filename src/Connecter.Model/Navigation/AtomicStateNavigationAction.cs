/*
 * Holds one navigation step that stores a snapshot of the current-state service's atomic state.
 * Executing the step asks the service to revert to that snapshot, and two steps are equal when
 * their snapshots are equal. The constructor records whether a web account was logged in and under
 * which name. IsValid later checks that record against the live account manager, the repository
 * list and the selected tags. While the step is active, it listens for removed item paths and
 * replaces its snapshot with the service's current one.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Web;
using sybelio;
using System;
using System.Collections.Generic;

namespace Connecter.Model.Navigation
{
    internal class AtomicStateNavigationAction : NavigationActionBase<AtomicStateNavigationAction>
    {
        #region Services

        private readonly ISettingsManager mSettingsManager;
        private readonly IRepositoriesManager mRepositoriesManager;
        private readonly IDCWebAccountManager mDCWebAccountsManager;

        #endregion

        /// <summary>
        /// Login snapshot taken once in the constructor. It stays false, with a null name, when
        /// nobody was logged in or the logged-in user object was null.
        /// </summary>
        private readonly bool mIsUserLoggedIn;
        private readonly string mLoggedInUserName;

        public override bool IsValid
        {
            // Check if the following conditions are true:
            // Selected repository path exists &&
            // ( if a non-sample web product is selected -> user is logged in ) &&
            // ( if the web products supply mode is lightbox -> login status matches ) &&
            // selected tags exist

            get
            {
                // The repository-path check applies only outside web items mode, and only when a
                // repository is selected.
                if (AtomicState.ItemsMode != ItemsSupplyMode.Web && AtomicState.SelectedRepository != null && !mRepositoriesManager.ContainsPath(AtomicState.SelectedRepository.DirectoryPath)) return false;
                if (AtomicState.SelectedWebProduct != null && !AtomicState.SelectedWebProduct.IsSample && !mDCWebAccountsManager.IsUserLoggedIn) return false;
                // In lightbox mode the step is rejected when login state or user name differs from
                // the constructor snapshot. For example, a step recorded while logged in as one
                // user becomes invalid after a logout or a switch to another account. A logged-out
                // snapshot matches only a null name.
                if (AtomicState.WebProductsMode == SupplyMode.Lightbox && 
                   (mIsUserLoggedIn != (mDCWebAccountsManager.IsUserLoggedIn && mDCWebAccountsManager.LoggedInUser != null) || !String.Equals(mLoggedInUserName, mDCWebAccountsManager.IsUserLoggedIn && mDCWebAccountsManager.LoggedInUser != null ? mDCWebAccountsManager.LoggedInUser.Name : null))) return false;
              

                // Tag IDs below 1 make the step invalid only when neither a repository nor a web
                // product is selected.
                if(AtomicState.SelectedRepository == null && AtomicState.SelectedWebProduct == null)
                {
                    foreach (ITag tag in AtomicState.SelectedTags)
                        if (tag.ID < 1) return false;
                }
                return true;
            }
        }

        public override bool ShouldSkipAction
        {
            get
            {
                 // A hidden repository outside web mode is passed over rather than removed while
                 // the settings hide hidden folders, so the step becomes reachable again once they
                 // are shown.
                 if (AtomicState.ItemsMode != ItemsSupplyMode.Web &&  AtomicState.SelectedRepository != null && AtomicState.SelectedRepository.IsHidden && !mSettingsManager.ShowHiddenFolders) 
                      return true;             

                 return false;
            }
        }

        public ICurrentStateServiceAtomicState AtomicState { get; private set; }

        public AtomicStateNavigationAction(ICurrentStateService stateService, ISettingsManager settingsManager, IRepositoriesManager repositoriesManager, IDCWebAccountManager dcWebAccountManager, ICurrentStateServiceAtomicState atomicState) : base(stateService)
        {
            mSettingsManager = settingsManager;
            mRepositoriesManager = repositoriesManager;
            mDCWebAccountsManager = dcWebAccountManager;
            AtomicState = atomicState;

            // Both conditions are required so that the recorded name is never read from a null
            // user.
            if(mDCWebAccountsManager.IsUserLoggedIn && mDCWebAccountsManager.LoggedInUser != null)
            {
                mIsUserLoggedIn = true;
                mLoggedInUserName = mDCWebAccountsManager.LoggedInUser.Name;
            }
        }

        public override bool IsStateServiceInThisActionState()
        {
            return mCurrentStateService.IsCurrentAtomicState(AtomicState);
        }

        protected override void OnExecute()
        {
            mCurrentStateService.RevertCurrentAtomicState(AtomicState);
        }

        public override void OnNavigatedTo()
        {
            AttachToEvents();
        }

        public override void OnNavigatedFrom()
        {
            DetachFromEvents();
        }

        private void AttachToEvents()
        {
            // Unsubscribing first keeps the handler from being added twice if OnNavigatedTo runs
            // again without OnNavigatedFrom in between.
            mCurrentStateService.ItemPathsRemoved -= this.OnStateServiceItemPathsRemovedEventHandler;
            mCurrentStateService.ItemPathsRemoved += this.OnStateServiceItemPathsRemovedEventHandler;
        }

        private void DetachFromEvents()
        {
            mCurrentStateService.ItemPathsRemoved -= this.OnStateServiceItemPathsRemovedEventHandler;
        }

        #region Event Handlers

        private void OnStateServiceItemPathsRemovedEventHandler(object sender, SingleValueEventArgs<IEnumerable<FilePath>> e)
        {
            // Replacing the snapshot also changes what EqualsCore compares and what a later
            // Execute reverts to.
            AtomicState = mCurrentStateService.GetCurrentAtomicSate();
        }

        #endregion

        #region Equitabillity

        protected override bool EqualsCore(AtomicStateNavigationAction action)
        {
            // NavigationActionsHistory relies on this value equality when it merges adjacent equal
            // steps and clears its last active step.
            return this.AtomicState.Equals(action.AtomicState);
        }
        #endregion

        #region Dispose

        protected override void OnDispose()
        {
            // Detaching here as well covers a step that is disposed while still subscribed, such
            // as one removed from history while active.
            DetachFromEvents();
        }

        #endregion
    }
}
