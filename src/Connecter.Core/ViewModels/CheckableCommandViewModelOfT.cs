/*
 * Binds one checkable command to a context for display and execution. SetContext stores the
 * context, and RefreshWithCurrentContext reads the command's status into Title, IsEnabled,
 * IsVisible and IsChecked. A change of IsChecked then runs OnIsCheckedChanged, which executes the
 * command on the stored context and raises CommandExecuted. The command's RequiresRefresh event
 * becomes this view-model's own RequiresRefresh, deferred to application idle, and is unsubscribed
 * in OnDispose.
 */
using System;
using System.Diagnostics.Contracts;
using Connecter.Common;
using Connecter.Model;
using Connecter.Services;

namespace Connecter.ViewModels
{
	public class CheckableCommandViewModel<TCommandContext> : CheckableCommandViewModel, ICommonCommandViewModel<TCommandContext>, IOrderable
		where TCommandContext : class
	{
		private readonly IDispatcherService mDispatcherService;

		#region Command/IContextualCommand

		public ICommonCommand CommonCommand { get { return Command; } }
		public ICheckableCommand<TCommandContext> Command { get; private set; }

		public bool IsSubcommand { get { return Command.Flags.HasFlag( CheckableCommandFlags.Subcommand ); } }

		#endregion

		#region OrderingPriority

		public double OrderingPriority { get { return Command.OrderingPriority; } }

		#endregion

		/// <summary>
		/// Shared by the refresh path and the execute path: IsChecked assignments made while
		/// refreshing happen inside ActivateFor on this guard, and OnIsCheckedChanged runs the
		/// command through Guard on the same object.
		/// </summary>
		private readonly EventCascadeGuard mOnIsCheckedChangedGuard;

		#region Constructor


		public CheckableCommandViewModel( IDispatcherService dispatcherService, ICheckableCommand<TCommandContext> command ) : base( command.CommandType )
		{
			mDispatcherService = dispatcherService;
			Command = command;
			Command.RequiresRefresh += OnCommandRequiresRefreshEventHandler;

			// Set through the field so no IsEnabled notification is raised during construction;
			// IsVisible keeps its false default until a context is set.
			mIsEnabled = true;

			mOnIsCheckedChangedGuard = new EventCascadeGuard();
		}

		#endregion

		#region Context

		private TCommandContext mContext;

		public void SetContext( TCommandContext context )
		{
			mContext = context;
			RefreshWithCurrentContext();
		}

		public void RefreshWithCurrentContext()
		{
			mOnIsCheckedChangedGuard.ActivateFor( () =>
			{
				if( mContext != null )
				{
					CheckableCommandStatus status = Command.GetStatus( mContext );
					Title = status.Title;
					if( status.Availability == CommandAvailability.Disabled )
					{
						IsEnabled = false;
						IsVisible = true;
						IsChecked = status.IsChecked;
					}
					else if( status.Availability == CommandAvailability.Enabled )
					{
						IsVisible = true;
						IsEnabled = true;
						IsChecked = status.IsChecked;
					}
					else
					{
						IsEnabled = false;
						IsVisible = false;
						// Don't set IsChecked in that case... keep the old value because the command
						// might come back at some point with this same state.
					}
				}
				else
				{
					Title = string.Empty;
					IsVisible = false;
					// Don't set IsChecked in that case... keep the old value because the command
					// might come back at some point with this same state.
				}
			}, null );
		}

		#endregion

		protected override void OnIsCheckedChanged()
		{
			mOnIsCheckedChangedGuard.Guard( () =>
			{
				try
				{
					// Runs with whatever context was last stored, which is null if SetContext was
					// never called; the finally makes CommandExecuted fire even when Execute
					// throws.
					Command.Execute( mContext );
				}
				finally
				{
					RaiseCommandExecuted();
				}
			} );
		}

		#region Events Handling

		private void OnCommandRequiresRefreshEventHandler( object sender, EventArgs e )
		{
			// RequiresRefresh is raised later, when the application is idle, not inside the
			// command's own event call.
			mDispatcherService
				.OnApplicationIdleAsync( () => RaiseRequiresRefresh() );
		}

		#endregion

		protected override void OnDispose()
		{
			base.OnDispose();
			Command.RequiresRefresh -= OnCommandRequiresRefreshEventHandler;
		}
	}
}
