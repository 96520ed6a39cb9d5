/*
 * A navigation history entry that holds a snapshot of the current-state service and restores it
 * when executed. The constructor records whether a user was logged in and under which name.
 * IsValid can then reject the snapshot when the repository, tags or collections it refers to are
 * gone, or when the web session no longer fits it. While the entry is active, from OnNavigatedTo
 * to OnNavigatedFrom, it listens for removed item paths and swaps in the service's current
 * snapshot. ShouldSkipAction lets history moves pass over hidden repositories while hidden folders
 * are not shown.
 */
namespace Connecter.Components.Navigation
{
    using System.Linq;
    using Model;
    using Model.Web;
    using IO;
    using Model.Items;
    using Model.BusinessObjects;

    internal class AtomicStateNavigationAction : NavigationActionBase<AtomicStateNavigationAction>
    {
        private readonly ISettingsManager mSettingsManager;
        private readonly IDCWebAccountManager mDCWebAccountsManager;
        private readonly IRootTagsContainer mRootTagsContainer;
        private readonly IItemCollectionsContainer mItemsCollectionsContainer;
        private readonly IRootRepositoriesContainer mRootRepositoriesContainer;

        /// <summary>
        /// Login snapshot taken once in the constructor; IsValid compares against it only when
        /// WebProductsMode is User.
        /// </summary>
        private readonly bool mIsUserLoggedIn;
        private readonly string mLoggedInUserName;

        public override bool IsValid
        {
            get
            {
                // Repository membership is checked only outside Product mode, so in Product mode a
                // repository that has left the root container does not invalidate the entry.
                if (AtomicState.ItemsMode != ItemsSupplyMode.Product)
                {
                    if (AtomicState.SelectedRepository != null)
                    {
                        if (!mRootRepositoriesContainer.ContainsRepository(AtomicState.SelectedRepository))
                        {
                            return false;
                        }
                    }
                }

                if (AtomicState.SelectedWebProduct != null)
                {
                    // Sample products stay valid when logged out; any other selected product needs
                    // a login at the time of the check.
                    if (!AtomicState.SelectedWebProduct.IsSample)
                    {
                        if (!mDCWebAccountsManager.IsUserLoggedIn)
                        {
                            return false;
                        }
                    }
                }

                if (AtomicState.WebProductsMode == SupplyMode.User)
                {
                    bool isLoggedIn = mDCWebAccountsManager.IsUserLoggedIn && mDCWebAccountsManager.LoggedInUser != null;
                    // Example: created while logged in as one user, then that user logs out, gives
                    // false != true and the entry is invalid. If a different user logs in, the
                    // names differ and the entry is also invalid.
                    if (mIsUserLoggedIn != isLoggedIn ||
                        mLoggedInUserName != (isLoggedIn ? mDCWebAccountsManager.LoggedInUser.Name : null))
                    {
                        return false;
                    }
                }

                // Tag checks apply only when neither a repository nor a web product is selected.
                // DescendantsAndSelf is enumerated again for each selected tag.
                if (AtomicState.SelectedRepository == null && AtomicState.SelectedWebProduct == null)
                {
                    foreach (ITag tag in AtomicState.SelectedTags)
                    {
                        if (!mRootTagsContainer.DescendantsAndSelf().Contains(tag))
                        {
                            return false;
                        }
                    }
                }

                // An empty collection selection skips the loop and leaves the entry valid.
                if (AtomicState.SelectedCollections.Any())
                {
                    foreach (IItemsCollection collection in AtomicState.SelectedCollections)
                    {
                        if (!mItemsCollectionsContainer.Contains(collection))
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
        }

        public override bool ShouldSkipAction
        {
            get
            {
                if (AtomicState.ItemsMode != ItemsSupplyMode.Product)
                {
                    if (this.AtomicState.SelectedRepository != null)
                    {
                        // A hidden repository is skipped only while hidden folders are not shown;
                        // it stays in the history and is not invalid.
                        if (this.AtomicState.SelectedRepository.IsHidden && !mSettingsManager.ShowHiddenFolders)
                        {
                            return true;
                        }

                    }
                }

                return false;
            }
        }

        public ICurrentStateServiceAtomicState AtomicState { get; private set; }

        public AtomicStateNavigationAction(
            ICurrentStateService stateService,
            ISettingsManager settingsManager,
            IRootTagsContainer rootTagsContainer,
            IRootRepositoriesContainer rootRepositoriesContainer,
            IItemCollectionsContainer itemsCollectionsContainer,
            IDCWebAccountManager dcWebAccountManager,
            ICurrentStateServiceAtomicState atomicState
            )
            : base(stateService)
        {
            mSettingsManager = settingsManager;
            mRootTagsContainer = rootTagsContainer;
            mDCWebAccountsManager = dcWebAccountManager;
            mRootRepositoriesContainer = rootRepositoriesContainer;
            mItemsCollectionsContainer = itemsCollectionsContainer;
            this.AtomicState = atomicState;

            // A logged-in state with a null LoggedInUser is recorded as logged out, with a null
            // name, which matches how IsValid computes isLoggedIn.
            if (mDCWebAccountsManager.IsUserLoggedIn && mDCWebAccountsManager.LoggedInUser != null)
            {
                mIsUserLoggedIn = true;
                mLoggedInUserName = mDCWebAccountsManager.LoggedInUser.Name;
            }
        }

        public override bool IsStateServiceInThisActionState()
        {
            return mCurrentStateService.IsCurrentAtomicState(this.AtomicState);
        }

        protected override void OnExecute()
        {
            // Executing the entry restores its stored snapshot into the state service.
            mCurrentStateService.RevertCurrentAtomicState(this.AtomicState);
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
            // Removing before adding keeps a second OnNavigatedTo from subscribing the handler
            // twice.
            mCurrentStateService.ItemPathsRemoved -= OnStateServiceItemPathsRemovedEventHandler;
            mCurrentStateService.ItemPathsRemoved += OnStateServiceItemPathsRemovedEventHandler;
        }

        private void DetachFromEvents()
        {
            mCurrentStateService.ItemPathsRemoved -= OnStateServiceItemPathsRemovedEventHandler;
        }

        private void OnStateServiceItemPathsRemovedEventHandler(object sender, sybelio.SingleValueEventArgs<System.Collections.Generic.IEnumerable<FilePath>> e)
        {
            // After item paths are removed, the entry adopts the service's current snapshot, so a
            // later restore uses the post-removal state instead of the one captured earlier.
            this.AtomicState = mCurrentStateService.GetCurrentAtomicSate();
        }

        protected override bool RepresentSameStateAsCore(AtomicStateNavigationAction action)
        {
            // Equality of snapshots; the history uses this to collapse neighbouring entries that
            // would restore the same state.
            return this.AtomicState.Equals(action.AtomicState);
        }

        protected override void OnDispose()
        {
            // Detaching on dispose means the state service no longer calls back into a removed
            // entry.
            DetachFromEvents();
        }
    }
}
