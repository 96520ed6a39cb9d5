/*
 * Records entering tags search mode with the tags search string captured at construction, and
 * replays it by entering search mode with that string. Unlike the repository and web product
 * variants, matching against another action goes through StringMatcher.ExactMatch instead of
 * string.Equals. Skipping and state recognition still use ordinal string.Equals.
 */
using Connecter.Model;
using System;

namespace Connecter.Components.Navigation
{
    class TagsSearchModeEnteredNavigationAction : NavigationActionBase<TagsSearchModeEnteredNavigationAction>
    {
        #region Fields

        private readonly string mSearchString;

        #endregion

        #region Properties

        public override bool ShouldSkipAction
        {
            get 
            {
                return string.Equals(mCurrentStateService.TagsSearchString, mSearchString);
            }
        }

        #endregion

        #region Constructor

        public TagsSearchModeEnteredNavigationAction(ICurrentStateService currentStateService)
            :base(currentStateService)
        {
            // Captured once, so later edits to the service's string don't change what this entry
            // restores.
            mSearchString = currentStateService.TagsSearchString;
        }

        #endregion

        #region INavigationAction Members

        public override bool IsStateServiceInThisActionState()
        {
            return mCurrentStateService.TagsMode == SupplyMode.Search && string.Equals(mSearchString, mCurrentStateService.TagsSearchString);
        }

        #endregion

        #region NavigationActionBase Members

        protected override void OnExecute()
        {
            mCurrentStateService.EnterTagsSearchMode(mSearchString);
        }

        protected override bool RepresentSameStateAsCore(TagsSearchModeEnteredNavigationAction action)
        {
            return StringMatcher.ExactMatch(mSearchString, action.mSearchString);
        }

        #endregion
    }
}
