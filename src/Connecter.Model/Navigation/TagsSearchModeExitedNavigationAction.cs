/*
 * Navigation step that exits tags search mode; both the skip test and the state test check only
 * that the service is outside search mode.
 */
namespace Connecter.Model.Navigation
{
	internal class TagsSearchModeExitedNavigationAction : NavigationActionBase<TagsSearchModeExitedNavigationAction>
	{
		public override bool ShouldSkipAction
		{
			get { return mCurrentStateService.TagsMode != SupplyMode.Search; }
		}

		public TagsSearchModeExitedNavigationAction(ICurrentStateService currentStateService) :
			base(currentStateService)
		{
		}
		
		public override bool IsStateServiceInThisActionState()
		{
			return mCurrentStateService.TagsMode != SupplyMode.Search;
		}

		protected override void OnExecute()
		{
			mCurrentStateService.ExitTagsSearchMode();
		}
	}
}
