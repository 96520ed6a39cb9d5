/*
 * Records leaving repository search mode. The action carries no data, so replay just exits search
 * mode, and any two such actions count as the same state.
 */
using Connecter.Model;

namespace Connecter.Components.Navigation
{
    class RepositorySearchModeExitedNavigationAction : NavigationActionBase<RepositorySearchModeExitedNavigationAction>
    {
        #region Properties

        /// <summary>
        /// Skipping and state recognition use the same test: repositories mode is anything other
        /// than Search, meaning search mode has already been left.
        /// </summary>
        public override bool ShouldSkipAction
        {
            get 
            {
                return mCurrentStateService.RepositoriesMode != SupplyMode.Search;
            }
        }

        #endregion

        #region Constructor

        public RepositorySearchModeExitedNavigationAction(ICurrentStateService currentStateService)
            :base(currentStateService)
        {
        }

        #endregion

        #region INavigationAction Members

        public override bool IsStateServiceInThisActionState()
        {
            return mCurrentStateService.RepositoriesMode != SupplyMode.Search;
        }

        #endregion

        #region NavigationActionBase Members

        protected override void OnExecute()
        {
            mCurrentStateService.ExitRepositoriesSearchMode();
        }

        protected override bool RepresentSameStateAsCore(RepositorySearchModeExitedNavigationAction action)
        {
            return true;
        }

        #endregion
    }
}
