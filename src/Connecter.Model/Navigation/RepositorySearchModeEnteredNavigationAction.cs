/*
 * Navigation step that restores repository search mode with the search string captured when the
 * step was created.
 */
namespace Connecter.Model.Navigation
{
	using System;

	internal class RepositorySearchModeEnteredNavigationAction : NavigationActionBase<RepositorySearchModeEnteredNavigationAction>
	{
		private readonly String mSearchString;

		/// <summary>
		/// Compares only the search string, not the mode: the step is skipped whenever the service
		/// already holds the captured string.
		/// </summary>
		public override bool ShouldSkipAction
		{
			get
			{
				return string.Equals(mCurrentStateService.RepositoriesSearchString, mSearchString);
			}
		}

		public RepositorySearchModeEnteredNavigationAction(ICurrentStateService stateService) :
			base(stateService)
		{
			mSearchString = stateService.RepositoriesSearchString;
		}

		public override bool IsStateServiceInThisActionState()
		{
			return mCurrentStateService.RepositoriesMode == SupplyMode.Search && string.Equals(mSearchString, mCurrentStateService.RepositoriesSearchString);
		}

		protected override void OnExecute()
		{
			mCurrentStateService.EnterRepositoriesSearchMode(mSearchString);
		}

		/// <summary>
		/// Two steps are equal when their captured strings match by ordinal comparison; two null
		/// strings also count as equal.
		/// </summary>
		protected override bool EqualsCore(RepositorySearchModeEnteredNavigationAction action)
		{
			return string.Equals(mSearchString, action.mSearchString);
		}
	}
}
