/*
 * Records leaving web products search mode. It holds no data, so replay only calls
 * ExitWebProductsSearchMode, and any two such actions are considered the same state.
 */
using Connecter.Model;

namespace Connecter.Components.Navigation
{
    class WebProductsSearchModeExitedNavigationAction : NavigationActionBase<WebProductsSearchModeExitedNavigationAction>
    {
        #region Properties

        public override bool ShouldSkipAction
        {
            get 
            {
                // Same test as IsStateServiceInThisActionState: web products mode is not Search,
                // as after search mode has been left.
                return mCurrentStateService.WebProductsMode != SupplyMode.Search;
            }
        }

        #endregion

        #region Constructor

        public WebProductsSearchModeExitedNavigationAction(ICurrentStateService currentStateService) :
            base(currentStateService)
        { 
        }

        #endregion

        #region INavigationAction Members

        public override bool IsStateServiceInThisActionState()
        {
            return mCurrentStateService.WebProductsMode != SupplyMode.Search;
        }

        #endregion

        #region NavigationActionBase Members

        protected override void OnExecute()
        {
            mCurrentStateService.ExitWebProductsSearchMode();
        }

        protected override bool RepresentSameStateAsCore(WebProductsSearchModeExitedNavigationAction action)
        {
            return true;
        }

        #endregion
    }
}
