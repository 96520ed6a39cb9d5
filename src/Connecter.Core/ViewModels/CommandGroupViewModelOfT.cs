/*
 * Drives a command group shown as a button with a pop-up menu of sections that hold its
 * sub-commands. The sections are built lazily the first time the menu opens and are grouped by
 * command type. Each section gets this view-model as parent, so nested groups report back through
 * GroupCommandsMenuOpened and CloseContextMenu. Mouse-over flags on the button and on the menu
 * schedule a delayed check of whether the menu stays open, and each new schedule cancels the
 * previous one. Executed non-checkable commands close the menu, and the whole context menu through
 * the parent chain.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using Connecter.Common;
using Connecter.Model;
using Connecter.Services;
using sybelio;
using sybelio.Collections;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
	public class CommandGroupViewModel<TCommandContext> : CommandGroupViewModel, ICommandViewModelsParent<TCommandContext>, ICommonCommandViewModel<TCommandContext>, IOrderable
		where TCommandContext : class
	{
		private readonly IDispatcherService mDispatcherService;

		private readonly ICommandViewModelsParent<TCommandContext> mParent;

		#region CommonCommand

		public ICommonCommand CommonCommand
		{
			get { return mCommandGroup; }
		}

		#endregion

		#region OrderingPriority

		public double OrderingPriority { get { return mCommandGroup.OrderingPriority; } }

		#endregion

		#region Command groups

		private ICommandGroup<TCommandContext> mCommandGroup;

		/// <summary>
		/// Hovering the button opens the menu after 0.2 s; leaving the button or the menu re-checks
		/// after 0.7 s, which leaves time to move the pointer between them.
		/// </summary>
		private static readonly TimeSpan GroupMenuOpenDelay = TimeSpan.FromSeconds( 0.2 );
		private static readonly TimeSpan GroupMenuCloseDelay = TimeSpan.FromSeconds( 0.7 );
		#endregion

		#region Context

		private TCommandContext mContext;

		#endregion

		#region Commands

		private ObservableCollectionEx<CommandSectiionViewModel<TCommandContext>> mCommands;
		private readonly ListCollectionView mCommandsCollectionView;
		/// <summary>
		/// Set once the sections are built; after that the sections are not rebuilt by this class.
		/// </summary>
		private bool mAreViewModelsInitialized;

		public ICollectionView Commands { get { return mCommandsCollectionView; } }

		#endregion

		#region IsCommandsMenuOpened

		bool mIsCommandsMenuOpened;

		public bool IsCommandsMenuOpened
		{
			get { return mIsCommandsMenuOpened; }
			set
			{
				if( mIsCommandsMenuOpened == value )
					return;
				mIsCommandsMenuOpened = value;
				OnPropertyChanged( "IsCommandsMenuOpened" );

				if( mIsCommandsMenuOpened )
				{
					// Load Lazily.

					if( !mAreViewModelsInitialized )
					{
						// Set before building, so a nested set of IsCommandsMenuOpened during the
						// build does not build the sections a second time.
						mAreViewModelsInitialized = true;

						// Builds one section per distinct CommandType, ordered by that type's
						// OrderingPriority; for example, commands of types A, B, A give two
						// sections, [A, A] and [B]. ToList materializes the sections, so the two
						// loops below work on the same view-model objects instead of running the
						// factory again.
						IEnumerable<CommandSectiionViewModel<TCommandContext>> sections =
							mCommandGroup.ContextMenuCommands
								.GroupBy( x => x.CommandType )
								.OrderBy( g => g.Key.OrderingPriority )
								.Select( g => CommandSectiionViewModel.Create(
									g.Key,
									CommandViewModelFactory.Create(
										mDispatcherService,
										this,
										g.ToArray() ) ) )
								.ToList();
						foreach( CommandSectiionViewModel<TCommandContext> section in sections )
						{
							section.CommandExecuted += OnCommandExecutedEventHandler;
							section.RequiresRefresh += OnViewModelRequiresRefreshEventHandler;
							section.SetContext( mContext );
							section.RefreshWithCurrentContext();
							mCommands.Add( section );
						}

						// Refresh other subsections. (Submenu)
						foreach( CommandSectiionViewModel<TCommandContext> section in sections )
						{
							// This second pass runs only after every section is already in
							// mCommands.
							section.SetContext( mContext );
							section.RefreshWithCurrentContext();
						}

						RefreshLastCommandSeparatorVisibility();
					}

					// Called on every opening, not only the first, so the parent can close the
					// menus of sibling groups.
					mParent.GroupCommandsMenuOpened( this );
				}
			}
		}

		#endregion

		#region IsMouseOverButton

		bool mIsMouseOverButton;

		public bool IsMouseOverButton
		{
			get { return mIsMouseOverButton; }
			set
			{
				if( mIsMouseOverButton == value )
					return;
				mIsMouseOverButton = value;
				OnPropertyChanged( "IsMouseOverButton" );

				RefreshContextMenuVisibilityWithDelay( mIsMouseOverButton ? GroupMenuOpenDelay : GroupMenuCloseDelay );
			}
		}

		#endregion

		#region IsMouseOverCommandsMenu

		bool mIsMouseOverCommandsMenu;

		public bool IsMouseOverCommandsMenu
		{
			get { return mIsMouseOverCommandsMenu; }
			set
			{
				if( mIsMouseOverCommandsMenu == value )
					return;
				mIsMouseOverCommandsMenu = value;
				OnPropertyChanged( "IsMouseOverCommandsMenu" );
				// Only leaving the menu schedules a re-check; entering it just records the flag,
				// which a pending re-check started by leaving the button then reads. For example,
				// leave the button at 0 s and enter the menu at 0.3 s: the check at 0.7 s sees
				// IsMouseOverCommandsMenu true and keeps the menu open.
				if( !mIsMouseOverCommandsMenu )
					RefreshContextMenuVisibilityWithDelay( GroupMenuCloseDelay );

			}
		}

		#endregion

		#region ShowCommandsMenu

		public DelegateCommand ShowCommandsMenuCommand { get; private set; }

		private void ShowCommandsMenu()
		{
			IsCommandsMenuOpened = true;
		}

		#endregion

		#region Constructor

		public CommandGroupViewModel( IDispatcherService dispatcherService, ICommandViewModelsParent<TCommandContext> parent, ICommandGroup<TCommandContext> cmd ) : base( cmd.CommandType )
		{
			mDispatcherService = dispatcherService;
			mParent = parent;

			mCommands = new ObservableCollectionEx<CommandSectiionViewModel<TCommandContext>>();
			mCommandsCollectionView = new ListCollectionView( mCommands );

			ShowCommandsMenuCommand = new DelegateCommand( ShowCommandsMenu );

			mCommandGroup = cmd;
			mCommandGroup.RequiresRefresh += OnCommandRequiresRefreshEventHandler;

			RefreshLastCommandSeparatorVisibility();
		}

		#endregion

		#region Context

		public void SetContext( TCommandContext context )
		{
			mContext = context;

			RefreshWithCurrentContext();
		}

		public void RefreshWithCurrentContext()
		{
			// A null context leaves the group visible but disabled with an empty title, whereas
			// any availability other than Disabled or Enabled hides and disables it.
			if( mContext != null )
			{
				CommandStatus status = mCommandGroup.GetStatus( mContext );
				Title = status.Title;
				if( status.Availability == CommandAvailability.Disabled )
				{
					IsEnabled = false;
					IsVisible = true;
				}
				else if( status.Availability == CommandAvailability.Enabled )
				{
					IsVisible = true;
					IsEnabled = true;
				}
				else
				{
					IsEnabled = false;
					IsVisible = false;
				}
			}
			else
			{
				Title = string.Empty;
				IsVisible = true;
				IsEnabled = false;
			}
		}

		#endregion

		public void ForceCloseCommandsMenu()
		{
			// Pending delayed re-checks are cancelled first, so none can reopen the menu after it
			// has been forced closed.
			CancelDelayedShowCommandsMenuActions();
			IsCommandsMenuOpened = false;
		}

		/// <summary>
		/// Closes the menus of every child group in this menu's sections except the caller; closing
		/// a menu that is already closed does nothing, because the setter returns early on an
		/// unchanged value.
		/// </summary>
		public void GroupCommandsMenuOpened( CommandGroupViewModel<TCommandContext> callingGroupVM )
		{
			// If another group menu is opened from any other, in a second level of submenu,
			// close it.
			IEnumerable<CommandGroupViewModel<TCommandContext>> childOpenedMenus =
				mCommands
				.SelectMany( s => s.Commands.OfType<CommandGroupViewModel<TCommandContext>>() )
				.Where( g => g != callingGroupVM );
			foreach( CommandGroupViewModel<TCommandContext> g in childOpenedMenus )
				g.ForceCloseCommandsMenu();
		}

		public void CloseContextMenu()
		{
			// Forwards the request up the parent chain, so a request from any nesting depth
			// reaches the top-level parent.
			mParent.CloseContextMenu();
		}

		#region Hide/Show Commands Menu

		/// <summary>
		/// Source for the single pending delayed re-check; null when none is pending.
		/// </summary>
		CancellationTokenSource mTokenSource;

		private void CancelDelayedShowCommandsMenuActions()
		{
			if( mTokenSource != null )
			{
				mTokenSource.Cancel();
				mTokenSource.Dispose();
				mTokenSource = null;
			}
		}

		private void RefreshContextMenuVisibilityWithDelay( TimeSpan delay )
		{
			CancelDelayedShowCommandsMenuActions();

			mTokenSource = new CancellationTokenSource();
			// The token is copied to a local, so the continuation tests its own schedule's token
			// and not whichever source the field holds later.
			CancellationToken token = mTokenSource.Token;

			Task
				.Delay( delay, token )
				.CaptureContext( token )
				.WhenFinishes( () =>
				{
					// Re-evaluates both flags when the delay ends, so the menu stays open if the
					// pointer is over either the button or the menu.
					if( !token.IsCancellationRequested )
						IsCommandsMenuOpened = IsMouseOverButton || IsMouseOverCommandsMenu;
				} );
		}

		#endregion

		#region Separator

		/// <summary>
		/// Every section shows a separator except the last visible one; for example, sections A
		/// visible, B visible and C hidden give A true, B false and C true.
		/// </summary>
		protected void RefreshLastCommandSeparatorVisibility()
		{
			CommandSectiionViewModel lastVisibleSection = null;
			foreach( CommandSectiionViewModel c in mCommands )
			{
				c.ShowSeparator = true;
				if( c.IsVisible )
					lastVisibleSection = c;
			}
			if( lastVisibleSection != null )
				lastVisibleSection.ShowSeparator = false;
		}

		#endregion

		#region Event Handling

		private void OnCommandRequiresRefreshEventHandler( object sender, EventArgs e )
		{
			mDispatcherService
				.OnApplicationIdleAsync( () => RaiseRequiresRefresh() );
		}

		void OnCommandExecutedEventHandler( object sender, SingleValueEventArgs<ICommonCommandViewModel> e )
		{
			// Close popup (unless it's a check buttons command)
			bool isCheckStateCommand = e.Value.CommonCommand is ICheckableCommand;
			// Checkable commands leave the menu open; any other command closes this menu and asks
			// the parent to close the whole context menu.
			if( !isCheckStateCommand )
			{
				IsCommandsMenuOpened = false;
				mParent.CloseContextMenu();
			}
		}

		private void OnViewModelRequiresRefreshEventHandler( object sender, EventArgs e )
		{
			// A refresh request from any section refreshes all sections with the current context.
			foreach( CommandSectiionViewModel<TCommandContext> section in mCommands )
				section.RefreshWithCurrentContext();
		}

		#endregion

		protected override void OnDispose()
		{
			base.OnDispose();

			mCommandGroup.RequiresRefresh -= OnCommandRequiresRefreshEventHandler;

			foreach( CommandSectiionViewModel<TCommandContext> section in mCommands )
			{
				section.Dispose();
				section.CommandExecuted -= OnCommandExecutedEventHandler;
				section.RequiresRefresh -= OnViewModelRequiresRefreshEventHandler;
			}
		}
	}
}
