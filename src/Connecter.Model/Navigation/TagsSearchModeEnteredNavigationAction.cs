/*
 * Navigation step that re-enters tags search mode with the tags search string read at
 * construction.
 */
namespace Connecter.Model.Navigation
{
	using System;

	internal class TagsSearchModeEnteredNavigationAction : NavigationActionBase<TagsSearchModeEnteredNavigationAction>
	{
		private readonly String mSearchString;

		/// <summary>
		/// Skipped when the current tags search string equals the captured one, whatever the mode.
		/// With no EqualsCore override, two such steps are equal only if they are the same
		/// instance.
		/// </summary>
		public override bool ShouldSkipAction
		{
			get
			{
				return string.Equals(mCurrentStateService.TagsSearchString, mSearchString);
			}
		}

		public TagsSearchModeEnteredNavigationAction(ICurrentStateService currentStateService) :
			base(currentStateService)
		{
			mSearchString = currentStateService.TagsSearchString;
		}

		public override bool IsStateServiceInThisActionState()
		{
			return mCurrentStateService.TagsMode == SupplyMode.Search && string.Equals(mSearchString, mCurrentStateService.TagsSearchString);
		}

		protected override void OnExecute()
		{
			mCurrentStateService.EnterTagsSearchMode(mSearchString);
		}
	}
}
