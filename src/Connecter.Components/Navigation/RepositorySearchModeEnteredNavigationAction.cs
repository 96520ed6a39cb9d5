/*
 * Records entering repository search mode with the search string as it was when the action was
 * built, and replays it by entering search mode again with that string. It recognizes its own
 * state when the service is in search mode with an ordinal-equal string. Two such actions match
 * when their strings are equal.
 */
using Connecter.Model;

namespace Connecter.Components.Navigation
{
    class RepositorySearchModeEnteredNavigationAction : NavigationActionBase<RepositorySearchModeEnteredNavigationAction>
    {
        #region Fields

        private readonly string mSearchString;

        #endregion

        #region Properties

        /// <summary>
        /// True whenever the service's current repository search string equals the captured one
        /// under ordinal comparison, including when both are null.
        /// </summary>
        public override bool ShouldSkipAction
        {
            get 
            {
                return string.Equals(mCurrentStateService.RepositoriesSearchString, mSearchString);
            }
        }

        #endregion

        #region Constructor

        public RepositorySearchModeEnteredNavigationAction(ICurrentStateService stateService)
            : base(stateService)
        {
            mSearchString = stateService.RepositoriesSearchString;
        }
        #endregion

        #region INavigationAction Members

        public override bool IsStateServiceInThisActionState()
        {
            return mCurrentStateService.RepositoriesMode == SupplyMode.Search && string.Equals(mSearchString, mCurrentStateService.RepositoriesSearchString);
        }

        #endregion

        #region NavigationActionBase Members

        protected override void OnExecute()
        {
            mCurrentStateService.EnterRepositoriesSearchMode(mSearchString);
        }

        protected override bool RepresentSameStateAsCore(RepositorySearchModeEnteredNavigationAction action)
        {
           return string.Equals(mSearchString, action.mSearchString);
        }

        #endregion
    }
}
