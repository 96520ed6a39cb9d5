/*
 * Navigation step that restores web products search mode with the search string captured at
 * creation; steps with the same captured string compare equal.
 */
namespace Connecter.Model.Navigation
{
	using System;

	internal class WebProductsSearchModeEnteredNavigationAction : NavigationActionBase<WebProductsSearchModeEnteredNavigationAction>
	{
		private readonly String mSearchString;

		public override bool ShouldSkipAction
		{
			get
			{
				return string.Equals(mCurrentStateService.WebProductsSearchString, mSearchString);
			}
		}

		public WebProductsSearchModeEnteredNavigationAction(ICurrentStateService currentStateService) :
			base(currentStateService)
		{
			// The base constructor has already stored the service, so the protected field can be
			// read here.
			mSearchString = mCurrentStateService.WebProductsSearchString;
		}

		public override bool IsStateServiceInThisActionState()
		{
			return mCurrentStateService.WebProductsMode == SupplyMode.Search && string.Equals(mSearchString, mCurrentStateService.WebProductsSearchString);
		}

		protected override void OnExecute()
		{
			mCurrentStateService.EnterWebProductsSearchMode(mSearchString);
		}

		protected override bool EqualsCore(WebProductsSearchModeEnteredNavigationAction action)
		{
			return string.Equals(mSearchString, action.mSearchString);
		}
	}
}
