/*
 * Drives the repository tree's search field, holding the search text and whether the user has the
 * field open. Commands become calls on the current state service, whose search-mode entered and
 * exited events feed back into these same properties. Opening the field broadcasts a close message
 * to other search fields. The same guard object wraps both that broadcast and this instance's
 * handler for it.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using sybelio.Presentation.WPF.Commands;
using Connecter.Model;
using Connecter.Messaging;

namespace Connecter.ViewModels
{
	public class RepositoriesTreeSearchViewModel : BaseViewModel
	{
		readonly RepositoriesTreeViewModel mParent;
		readonly IMessageMediator mMessanger;
		readonly ICurrentStateService mCurrentStateService;
		readonly EventCascadeGuard mCloseSearchFieldGuard;

		string mSearchString;
		bool mIsUserSeachActive;
		DelegateCommand mStartSearchCommand;
		DelegateCommand mClearSearchCommand;
		DelegateCommand mExitSearchModeCommand;


		public string SearchString
		{
			get { return mSearchString; }
			set
			{
				if (string.Equals(mSearchString, value))
					return;
				mSearchString = value;
				OnPropertyChanged(nameof(SearchString));
			}
		}

		public bool IsUserSeachActive
		{
			get { return mIsUserSeachActive; }
			set
			{
				SetIsUserSearchActiveCore(value, true);
			}
		}

		/// <summary>
		/// Does nothing when the value is unchanged, so no events fire and no message is sent. The
		/// message handler passes false so that closing in response to a broadcast does not send
		/// another one.
		/// </summary>
		void SetIsUserSearchActiveCore(bool value, bool sendCloseSearchBoxesMessage)
		{
			if (mIsUserSeachActive == value)
				return;

			var oldValue = mIsUserSeachActive;
			OnPropertyChanging(nameof(IsUserSeachActive));
			mIsUserSeachActive = value;
			OnPropertyChanged(nameof(IsUserSeachActive));

			OnIsUserSeachActiveChanged(oldValue, value, sendCloseSearchBoxesMessage);
		}

		/// <summary>
		/// Closing the field leaves the service's search mode if it is active; opening it
		/// broadcasts the close message when allowed. Either way the text is cleared.
		/// </summary>
		void OnIsUserSeachActiveChanged(bool oldValue, bool newValue, bool sendCloseSearchBoxesMessage)
		{
			if (oldValue)
			{
				if (mCurrentStateService.RepositoriesMode == SupplyMode.Search)
					mCurrentStateService.ExitRepositoriesSearchMode();
			}
			else
			{
				if (sendCloseSearchBoxesMessage)
					mCloseSearchFieldGuard.ActivateFor(() => mMessanger.SendMessage<string>("CloseSearchFieldsMessage"), null);
			}

			SearchString = string.Empty;
		}

		public ICommand StartSearchCommand
		{
			get
			{
				return mStartSearchCommand;
			}
		}

		/// <summary>
		/// Ignores empty text and a repeat of the search already running. Example: if a search for
		/// "foo" is running, entering "foo" again returns, while "bar" enters search mode with
		/// "bar".
		/// </summary>
		void StartSearchAction()
		{
			if (string.IsNullOrEmpty(SearchString) || (mParent.IsSearching && string.Equals(mCurrentStateService.RepositoriesSearchString, SearchString)))
				return;

			mCurrentStateService.EnterRepositoriesSearchMode(SearchString);
		}

		public ICommand ClearSearchCommand
		{
			get
			{
				return mClearSearchCommand;
			}
		}

		/// <summary>
		/// While a search runs, this only stops it and keeps the text; otherwise it clears the
		/// text.
		/// </summary>
		void ClearSearchAction()
		{
			if (mParent.IsSearching)
			{
				mParent.StopSearching();
				return;
			}

			SearchString = string.Empty;
		}

		public ICommand ExitSearchModeCommand
		{
			get
			{
				return mExitSearchModeCommand;
			}
		}

		/// <summary>
		/// Each call backs out one level: it stops a running search, else clears the text, else
		/// leaves search mode.
		/// </summary>
		public void ExitSearchModeAction()
		{
			if (!IsUserSeachActive)
				return;

			if (mParent.IsSearching)
			{
				mParent.StopSearching();
				return;
			}

			if (!string.IsNullOrEmpty(SearchString))
			{
				SearchString = string.Empty;
				return;
			}

			ExitSearchMode();
		}

		public RepositoriesTreeSearchViewModel(RepositoriesTreeViewModel parent, IMessageMediator messanger)
		{
			mParent = parent;
			mMessanger = messanger;
			mCurrentStateService = mParent.CurrentStateService;
			mCloseSearchFieldGuard = new EventCascadeGuard();

			mMessanger.RegisterHandler("CloseSearchFieldsMessage", OnCloseSearchFieldsMessageHandler);
			mCurrentStateService.RepositoriesSearchModeEntered += OnCurrentStateServiceRepositoriesSearchModeEnteredEventHandler;
			mCurrentStateService.RepositoriesSearchModeExited += OnCurrentStateServiceRepositoriesSearchModeExitedEventHandler;

			mExitSearchModeCommand = new DelegateCommand(ExitSearchModeAction);

			mStartSearchCommand = new DelegateCommand(StartSearchAction);
			mClearSearchCommand = new DelegateCommand(ClearSearchAction);
		}

		public void ToggleIsSearchModeActve()
		{
			IsUserSeachActive = !IsUserSeachActive;
		}

		/// <summary>
		/// If the service is in search mode, this exits it and relies on the exited event to close
		/// the field; otherwise it closes the field directly.
		/// </summary>
		void ExitSearchMode()
		{
			if (mCurrentStateService.RepositoriesMode == SupplyMode.Search)
			{
				mCurrentStateService.ExitRepositoriesSearchMode();
			}
			else
			{
				if (IsUserSeachActive)
					IsUserSeachActive = false;
			}
		}

		void OnCloseSearchFieldsMessageHandler()
		{
			mCloseSearchFieldGuard.Guard(() =>
				{
					if (mCurrentStateService.RepositoriesMode != SupplyMode.Search)
						SetIsUserSearchActiveCore(false, false);
				});
		}

		void OnCurrentStateServiceRepositoriesSearchModeEnteredEventHandler(object sender, EventArgs e)
		{
			// This must come before the text assignment, because activating the field clears
			// SearchString.
			IsUserSeachActive = true;
			SearchString = mCurrentStateService.RepositoriesSearchString;
		}

		void OnCurrentStateServiceRepositoriesSearchModeExitedEventHandler(object sender, EventArgs e)
		{
			SearchString = string.Empty;
			IsUserSeachActive = false;
		}
	}
}
