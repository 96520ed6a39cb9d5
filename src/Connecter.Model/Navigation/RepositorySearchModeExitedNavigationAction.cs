/*
 * Navigation step that leaves repository search mode. It is skipped, and reports the service as
 * already in its state, whenever the service is not in search mode. Equality stays the base
 * reference comparison.
 */
namespace Connecter.Model.Navigation
{
	internal class RepositorySearchModeExitedNavigationAction : NavigationActionBase<RepositorySearchModeExitedNavigationAction>
	{
		public override bool ShouldSkipAction
		{
			get { return mCurrentStateService.RepositoriesMode != SupplyMode.Search; }
		}

		public RepositorySearchModeExitedNavigationAction(ICurrentStateService currentStateService) :
			base(currentStateService)
		{
		}

		public override bool IsStateServiceInThisActionState()
		{
			return mCurrentStateService.RepositoriesMode != SupplyMode.Search;
		}

		protected override void OnExecute()
		{
			mCurrentStateService.ExitRepositoriesSearchMode();
		}
	}
}
