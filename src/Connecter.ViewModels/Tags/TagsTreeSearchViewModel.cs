/*
 * Backs the tags panel search box: it holds the search text and whether the box is open, and keeps
 * both in step with the tags search mode of the current-state service. Non-empty typed text starts
 * a delayed search through SearchHelper, which calls EnterSearchMode when it fires. Emptying the
 * text, or closing the box, cancels any pending search and leaves search mode. Three
 * EventCascadeGuard instances stop the service's events, the text setter and the
 * close-search-fields broadcast from feeding back into one another. Ctrl+F toggles the box while
 * the mouse is over the tags panel.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using Connecter.Composition;
using Connecter.Messaging;
using Connecter.Model;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;
using Connecter.Input;

namespace Connecter.ViewModels.Tags
{
	[ExportViewModel("TagsTreeSearchViewModel")]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class TagsTreeSearchViewModel : BaseViewModel
	{
		public string SearchString
		{
			get { return mSearchString; }
			set
			{
				// Setting the same text returns before any notification, so no search is
				// restarted.
				if (string.Equals(mSearchString, value))
				{
					return;
				}

				string oldValue = mSearchString;
				mSearchString = value;
				OnPropertyChanged("SearchString");
				// When the text is set from a service event inside
				// mSearchStringChangedGuard.ActivateFor, this path is meant to stay quiet, so no
				// search is started or exited.
				mSearchStringChangedGuard.Guard(() => OnSearchStringChanged(oldValue, value));
			}
		}

		private void OnSearchStringChanged(string oldValue, string newValue)
		{
			if (!string.IsNullOrEmpty(newValue))
			{
				mSearchHelper.StartDelayedSearch(newValue);
			}
			else
			{
				// This runs inside the entered/exited guard, so the Exited event raised by the
				// service returns early instead of also closing the box.
				mTagsSearchModeEnteredExitedGuard.ActivateFor(
					() =>
					{
						mSearchHelper.CancelDelayedSearch();
						mCurrentStateService.ExitTagsSearchMode();
					});
			}
		}

		public bool IsUserSeachActive
		{
			get { return mIsUserSeachActive; }

			set
			{
				// Opening the box through the public setter always broadcasts the close message to
				// other search fields. The message handler calls the core method with false, so it
				// does not rebroadcast.
				SetIsUserSearchActiveCore(value, sendCloseSearchBoxesMessage: true);
			}
		}

		private void SetIsUserSearchActiveCore(bool value, bool sendCloseSearchBoxesMessage)
		{
			if (mIsUserSeachActive == value)
			{
				return;
			}

			bool oldValue = mIsUserSeachActive;

			OnPropertyChanging("IsUserSeachActive");
			mIsUserSeachActive = value;
			OnPropertyChanged("IsUserSeachActive");

			OnIsUserSeachActiveChanged(oldValue, value, sendCloseSearchBoxesMessage);
		}

		private void OnIsUserSeachActiveChanged(bool oldValue, bool newValue, bool sendCloseSearchBoxesMessage)
		{
			// Closing cancels any pending search and leaves search mode if the service is in it.
			// Opening announces itself under mCloseSearchFieldGuard, so this class's own handler
			// ignores its broadcast.
			if (oldValue)
			{
				mSearchHelper.CancelDelayedSearch();

				if (mCurrentStateService.TagsMode == SupplyMode.Search)
				{
					mCurrentStateService.ExitTagsSearchMode();
				}
			}
			else if (sendCloseSearchBoxesMessage)
			{
				mCloseSearchFieldGuard.ActivateFor(
					() =>
					{
						mMessageMediator.SendMessage<string>("CloseSearchFieldsMessage");
					});
			}

			// The text is reset on both open and close. If it is already empty, the setter returns
			// at once.
			SearchString = string.Empty;
		}

		public ICommand StartSearchCommand
		{
			get { return mStartSearchCommand; }
		}

		private void StartSearchAction()
		{
			if (!string.IsNullOrEmpty(SearchString))
			{
				// The command skips the delay that typing uses and searches right away.
				mSearchHelper.StartImmediateSearch(SearchString);
			}
			else
			{
				mCurrentStateService.ExitTagsSearchMode();
				mSearchHelper.CancelDelayedSearch();
			}
		}

		public ICommand ClearSearchCommand
		{
			get { return mClearSearchCommand; }
		}

		private void ClearSearchAction()
		{
			SearchString = string.Empty;
		}

		public ICommand ExitSearchModeCommand
		{
			get { return mExitSearchModeCommand; }
		}

		private void ExitSearchModeAction()
		{
			// Two presses are needed: the first clears non-empty text, and the second closes the
			// box.
			if (!IsUserSeachActive)
			{
				return;
			}

			if (!string.IsNullOrEmpty(SearchString))
			{
				SearchString = string.Empty;
			}
			else
			{
				IsUserSeachActive = false;
			}
		}

		[ImportingConstructor]
		public TagsTreeSearchViewModel(
			IKeyboardService keyboardService,
			IMessageMediator messageMediator,
			ICurrentStateService stateService)
		{
			mMessageMediator = messageMediator;
			mCurrentStateService = stateService;

			mMessageMediator.RegisterHandler("CloseSearchFieldsMessage", OnCloseSearchFieldsMessageHandler);
			mCurrentStateService.TagsSearchModeEntered += OnCurrentStateServiceTagsSearchModeEnteredEventHandler;
			mCurrentStateService.TagsSearchModeExited += OnCurrentStateServiceTagsSearchModeExitedEventHandler;

			mStartSearchCommand = new DelegateCommand(StartSearchAction);
			mClearSearchCommand = new DelegateCommand(ClearSearchAction);
			mExitSearchModeCommand = new DelegateCommand(ExitSearchModeAction);

			mCloseSearchFieldGuard = new EventCascadeGuard();
			mSearchStringChangedGuard = new EventCascadeGuard();
			mTagsSearchModeEnteredExitedGuard = new EventCascadeGuard();

			// SearchHelper calls EnterSearchMode with the text once a delayed or immediate search
			// fires.
			mSearchHelper = new SearchHelper(EnterSearchMode);

			keyboardService.RegisterHandler(Key.F, ModifierKeys.Control, OnCtrlFKeyCombinationHandler);
		}

		public void ExitSearchMode()
		{
			// Exiting through the service is not guarded, so the service's Exited event clears the
			// text and closes the box.
			if (mCurrentStateService.TagsMode == SupplyMode.Search)
			{
				mCurrentStateService.ExitTagsSearchMode();
			}
			else if (IsUserSeachActive)
			{
				IsUserSeachActive = false;
			}
		}

		private void EnterSearchMode(string searchString)
		{
			// The guard makes the Entered event this raises return early, so it does not overwrite
			// text the user is still typing.
			mTagsSearchModeEnteredExitedGuard.ActivateFor(() => mCurrentStateService.EnterTagsSearchMode(searchString));
		}

		private void OnCtrlFKeyCombinationHandler()
		{
			if (UIState.Instance.IsMouseOverTagsPanel)
			{
				IsUserSeachActive = !IsUserSeachActive;
			}
		}

		private void OnCloseSearchFieldsMessageHandler()
		{
			mCloseSearchFieldGuard.Guard(
				() =>
					{
						// The tags box stays open while the repositories side is in search mode.
						if (mCurrentStateService.RepositoriesMode != SupplyMode.Search)
						{
							SetIsUserSearchActiveCore(false, sendCloseSearchBoxesMessage: false);
						}
					});
		}

		private void OnCurrentStateServiceTagsSearchModeEnteredEventHandler(object sender, EventArgs e)
		{
			// When search mode is entered from elsewhere, the box is opened and the service's
			// search text is copied in without starting a new search.
			if (mTagsSearchModeEnteredExitedGuard.IsActive)
			{
				return;
			}

			IsUserSeachActive = true;

			mSearchStringChangedGuard.ActivateFor(() => SearchString = mCurrentStateService.TagsSearchString);
		}

		private void OnCurrentStateServiceTagsSearchModeExitedEventHandler(object sender, EventArgs e)
		{
			if (mTagsSearchModeEnteredExitedGuard.IsActive)
			{
				return;
			}

			// The text is cleared under the guard first, so the empty text does not call
			// ExitTagsSearchMode again. The box is closed afterwards.
			mSearchStringChangedGuard.ActivateFor(() => SearchString = string.Empty);

			IsUserSeachActive = false;
		}

		// Instance variables
		private readonly IMessageMediator mMessageMediator;
		private readonly ICurrentStateService mCurrentStateService;
		private readonly SearchHelper mSearchHelper;
		private string mSearchString = string.Empty;
		private readonly EventCascadeGuard mCloseSearchFieldGuard;
		private readonly EventCascadeGuard mSearchStringChangedGuard;
		private readonly EventCascadeGuard mTagsSearchModeEnteredExitedGuard;

		private bool mIsUserSeachActive;

		private DelegateCommand mStartSearchCommand;
		private DelegateCommand mClearSearchCommand;
		private DelegateCommand mExitSearchModeCommand;
	}
}
