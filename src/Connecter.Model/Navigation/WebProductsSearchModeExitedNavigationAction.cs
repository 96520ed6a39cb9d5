/*
 * Navigation step that exits web products search mode. It is skipped, and reports the service as
 * already in its state, whenever the service is not in search mode.
 */
namespace Connecter.Model.Navigation
{
	internal class WebProductsSearchModeExitedNavigationAction : NavigationActionBase<WebProductsSearchModeExitedNavigationAction>
	{
		public override bool ShouldSkipAction
		{
			get { return mCurrentStateService.WebProductsMode != SupplyMode.Search; }
		}

		public WebProductsSearchModeExitedNavigationAction(ICurrentStateService currentStateService) :
			base(currentStateService)
		{
		}

		public override bool IsStateServiceInThisActionState()
		{
			return mCurrentStateService.WebProductsMode != SupplyMode.Search;
		}

		protected override void OnExecute()
		{
			mCurrentStateService.ExitWebProductsSearchMode();
		}
	}
}
