/*
 * Records entering web products search mode with the search string in effect at construction, and
 * replays it through EnterWebProductsSearchMode. It recognizes its own state when web products
 * mode is Search with an ordinal-equal string. Two such actions match when their strings are
 * equal.
 */
using Connecter.Model;
using System;

namespace Connecter.Components.Navigation
{
    class WebProductsSearchModeEnteredNavigationAction : NavigationActionBase<WebProductsSearchModeEnteredNavigationAction>
    {
        #region Fields

        private readonly string mSearchString;

        #endregion

        #region Properties

        public override bool ShouldSkipAction
        {
            get 
            {
                return string.Equals(mCurrentStateService.WebProductsSearchString, mSearchString);
            }
        }
        #endregion

        #region Contructors

        public WebProductsSearchModeEnteredNavigationAction(ICurrentStateService currentStateService)
            :base(currentStateService)
        {
            // Reads the inherited field rather than the parameter, relying on the base
            // constructor, which runs before this body, to have stored the service.
            mSearchString = mCurrentStateService.WebProductsSearchString;
        }

        #endregion

        #region INavigationAction Members

        public override bool IsStateServiceInThisActionState()
        {
            return mCurrentStateService.WebProductsMode == SupplyMode.Search && string.Equals(mSearchString, mCurrentStateService.WebProductsSearchString);
        }

        #endregion

        #region NavigationActionBase Members

        protected override void OnExecute()
        {
            mCurrentStateService.EnterWebProductsSearchMode(mSearchString);
        }

        protected override bool RepresentSameStateAsCore(WebProductsSearchModeEnteredNavigationAction action)
        {
            return string.Equals(mSearchString, action.mSearchString);
        }

        #endregion
    }
}
