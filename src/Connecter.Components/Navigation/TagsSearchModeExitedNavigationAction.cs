/*
 * Records leaving tags search mode. With no captured data, replay only exits search mode, and
 * every pair of such actions is treated as the same state.
 */
using Connecter.Model;

namespace Connecter.Components.Navigation
{
    class TagsSearchModeExitedNavigationAction : NavigationActionBase<TagsSearchModeExitedNavigationAction>
    {
        #region Properties

        public override bool ShouldSkipAction
        {
            get 
            {
                // Both this and IsStateServiceInThisActionState hold when tags mode is anything
                // other than Search.
                return mCurrentStateService.TagsMode != SupplyMode.Search;
            }
        }

        #endregion

        #region Constructor

        public TagsSearchModeExitedNavigationAction(ICurrentStateService currentStateService)
            :base(currentStateService)
        {
        }

        #endregion

        #region INavigationAction Members

        public override bool IsStateServiceInThisActionState()
        {
            return mCurrentStateService.TagsMode != SupplyMode.Search;
        }

        #endregion

        #region NavigationActionBase Members

        protected override void OnExecute()
        {
            mCurrentStateService.ExitTagsSearchMode();
        }

        protected override bool RepresentSameStateAsCore(TagsSearchModeExitedNavigationAction action)
        {
            return true;
        }

        #endregion
    }
}
