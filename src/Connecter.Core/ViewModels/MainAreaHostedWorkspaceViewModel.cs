/*
 * Backs a drop-down for a hosted teamwork workspace that shows the user's name and the current
 * workspace's name. While the drop-down is open, it lists the user's other workspaces. Opening the
 * drop-down starts an async load, serialized by an AsyncLock, that fetches the user's workspaces,
 * drops the current one and wraps the rest as item view models. Closing it cancels the pending
 * load through a CancellationTokenSource and empties the list. Logout, account switching and
 * workspace management are forwarded to the application service or the message mediator.
 */
using sybelio.Presentation.WPF.Commands;
using sybelio.Diagnostics;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using Connecter.Threading;
using Connecter.Messaging;
using Connecter.Services;
using Connecter.Teamwork;

namespace Connecter.ViewModels
{
	public class MainAreaHostedWorkspaceViewModel : BaseViewModel
	{
		/// <summary>
		/// Serializes loads, so a reopened drop-down waits until the previous load releases the
		/// lock before fetching again.
		/// </summary>
		private readonly AsyncLock mOperationsLock = new AsyncLock();

		/// <summary>
		/// Source for the most recently started load; cancelled, disposed and cleared when the
		/// drop-down closes.
		/// </summary>
		private CancellationTokenSource mTokenSource;

		private bool mIsLoading;
		private bool mIsDropDownOpen;

		private IReadOnlyList<MainAreaHostedWorkspaceItemViewModel> mWorkspaces = ImmutableArray<MainAreaHostedWorkspaceItemViewModel>.Empty;

		internal IMessageDialog MessageDialog
		{
			get;
			private set;
		}

		internal IMessageMediator MessageMediator
		{
			get;
			private set;
		}

		internal IPopupNotificationsQueue PopupNotificationsQueue
		{
			get;
			private set;
		}

		internal IWorkspacesApplicationService WorkspacesApplicationService
		{
			get;
			private set;
		}

		internal IHostedTeamworkWorkspaceManager HostedTeamworkWorkspaceManager
		{
			get;
			private set;
		}

		internal IHostedTeamworkWorkspaceUser User
		{
			get;
			private set;
		}

		internal IHostedTeamworkWorkspace CurrentWorkspace
		{
			get;
			private set;
		}

		public string Title
		{
			get { return this.User.Name; }
		}

		public bool IsLoading
		{
			get
			{
				return mIsLoading;
			}
			set
			{
				if ( mIsLoading == value )
					return;

				mIsLoading = value;
				OnPropertyChanged( "IsLoading" );
			}
		}

		public string ConnectionText
		{
			get { return this.CurrentWorkspace.DisplayName; }
		}

		public bool IsDropDownOpen
		{
			get
			{
				return mIsDropDownOpen;
			}
			set
			{
				if ( mIsDropDownOpen == value )
					return;

				mIsDropDownOpen = value;
				OnPropertyChanged( "IsDropDownOpen" );
				OnIsDropDownOpenChanged( value );
			}
		}

		private void OnIsDropDownOpenChanged( bool newValue )
		{
			// Reads the property rather than newValue; the two agree because the setter assigns
			// the field before calling this.
			if ( this.IsDropDownOpen )
			{
				LoadWorkspaces();
			}
			else
			{
				ClearWorkspaces();
			}
		}

		public IReadOnlyList<MainAreaHostedWorkspaceItemViewModel> Workspaces
		{
			get { return mWorkspaces; }
			set
			{
				mWorkspaces = value;
				OnPropertyChanged( "Workspaces" );
			}
		}

		public DelegateCommand LogoutCommand { get; private set; }

		private void LogoutCommandAction()
		{
			this.WorkspacesApplicationService.LogoutAsync();
		}

		public DelegateCommand SwithAccountCommand { get; private set; }

		private void SwithAccountCommandAction()
		{
			this.WorkspacesApplicationService.SwitchAccountAsync();
		}

		public DelegateCommand ManageWorkspacesCommand { get; private set; }

		private void ManageWorkspacesCommandAction()
		{
			// Closing the drop-down cancels any running load and clears the list before the
			// management view is requested.
			this.IsDropDownOpen = false;

			this.MessageMediator.SendMessage( ViewMessages.ShowWorkspaceManagementView );
		}

		public MainAreaHostedWorkspaceViewModel( IMessageDialog messageDialog, IMessageMediator messageMediator, IPopupNotificationsQueue popupNotificationsQueue, IWorkspacesApplicationService workspacesApplicationService, IHostedTeamworkWorkspaceManager hostedTeamworkWorkspaceManager, IHostedTeamworkWorkspace workspace, IHostedTeamworkWorkspaceUser user )
		{
			this.MessageDialog = messageDialog;
			this.MessageMediator = messageMediator;
			this.PopupNotificationsQueue = popupNotificationsQueue;
			this.WorkspacesApplicationService = workspacesApplicationService;
			this.HostedTeamworkWorkspaceManager = hostedTeamworkWorkspaceManager;
			this.User = user;
			this.CurrentWorkspace = workspace;

			this.LogoutCommand = new DelegateCommand( LogoutCommandAction );
			this.SwithAccountCommand = new DelegateCommand( SwithAccountCommandAction );
			this.ManageWorkspacesCommand = new DelegateCommand( ManageWorkspacesCommandAction );
		}

		private async void LoadWorkspaces()
		{
			// The token is taken before waiting on the lock, so closing the drop-down while this
			// load waits still cancels it.
			var token = GetCancellationToken();

			using ( var iac = await mOperationsLock.AcquireLockAsync() )
			{
				try
				{
					this.IsLoading = true;
					try
					{
						var workspaces = await this.HostedTeamworkWorkspaceManager.GetWorkspacesForUserAsync( this.User, token );

						// A cancelled load or an empty result leaves the list untouched; otherwise
						// the current workspace is filtered out, e.g. three workspaces including
						// the current one yield two items.
						if ( !token.IsCancellationRequested && workspaces.Any() )
						{
							this.Workspaces = ( from w in workspaces
												where w.ID != this.CurrentWorkspace.ID
												select new MainAreaHostedWorkspaceItemViewModel( this, w ) ).ToImmutableArray();
						}
					}
					catch ( OperationCanceledException )
					{
					}
					catch ( Exception ex )
					{
						// Cancellation above is swallowed silently; any other failure is logged
						// and reported as a popup notification.
						Log.Error( ex, "Error while loading workspaces" );
						this.PopupNotificationsQueue.PushUnexpectedErrorOccured();
					}
				}
				finally
				{
					// Runs after success, error or cancellation alike, so the loading flag is
					// reset once the lock is held.
					this.IsLoading = false;
				}
			}
		}

		private void ClearWorkspaces()
		{
			CancelCurrentOperation();
			// Assigns the field and then the property, whose setter raises the change
			// notification.
			this.Workspaces = mWorkspaces = ImmutableArray<MainAreaHostedWorkspaceItemViewModel>.Empty;
		}

		private CancellationToken GetCancellationToken()
		{
			// Each call creates a fresh source, and only the latest one is reachable by
			// CancelCurrentOperation.
			mTokenSource = new CancellationTokenSource();
			return mTokenSource.Token;
		}

		private void CancelCurrentOperation()
		{
			if ( mTokenSource != null )
			{
				// Cancels before disposing, and nulls the field so that a second close does
				// nothing.
				mTokenSource.Cancel();
				mTokenSource.Dispose();
				mTokenSource = null;
			}
		}
	}

	/// <summary>
	/// One entry in the drop-down list; it reads the application service and the user through its
	/// parent, so all entries share them.
	/// </summary>
	public class MainAreaHostedWorkspaceItemViewModel : BaseViewModel
	{
		private readonly MainAreaHostedWorkspaceViewModel mParent;

		internal IWorkspacesApplicationService WorkspacesApplicationService
		{
			get { return mParent.WorkspacesApplicationService; }
		}

		internal IHostedTeamworkWorkspaceUser User
		{
			get { return mParent.User; }
		}

		internal IHostedTeamworkWorkspace Workspace
		{
			get;
			private set;
		}

		public string Name
		{
			get { return this.Workspace.DisplayName; }
		}

		public DelegateCommand ActivateCommand { get; private set; }

		private void ActivateCommandAction()
		{
			// Activates this entry's workspace for the parent's user without awaiting the call.
			this.WorkspacesApplicationService.ActivateHostedTeamworkWorkspaceAsync( this.Workspace, this.User );
		}

		public MainAreaHostedWorkspaceItemViewModel( MainAreaHostedWorkspaceViewModel parent, IHostedTeamworkWorkspace workspace )
		{
			mParent = parent;
			this.Workspace = workspace;

			this.ActivateCommand = new DelegateCommand( ActivateCommandAction );
		}
	}
}
