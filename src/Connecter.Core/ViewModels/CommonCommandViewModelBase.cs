/*
 * Shared display state and events for command view-models. Title, tooltip, visibility and
 * enablement each raise PropertyChanged only when the value actually changes. ExecutingCommand,
 * CommandExecuted and RequiresRefresh carry empty arguments and are raised by subclasses.
 */
using System;
using System.Diagnostics.Contracts;
using Connecter.Common;

namespace Connecter.ViewModels
{
	public abstract class CommonCommandViewModelBase : BaseViewModel
	{
		#region Title

		protected string mTitle;

		public string Title
		{
			get { return mTitle; }
			set
			{
				// string.Equals compares ordinally and treats null and empty as different, so
				// setting an empty title over a null one still raises a change.
				if( string.Equals( mTitle, value ) )
					return;
				mTitle = value;
				OnPropertyChanged( "Title" );
			}
		}

		#endregion

		#region Tooltip

		private string mTooltip;

		public string Tooltip
		{
			get { return mTooltip; }
			set
			{
				if( string.Equals( mTooltip, value ) )
					return;
				mTooltip = value;
				OnPropertyChanged( "Tooltip" );
			}
		}

		#endregion

		#region IsVisible

		/// <summary>
		/// This field and mIsEnabled both start false and are protected, so subclasses can assign
		/// them directly without a change notification.
		/// </summary>
		protected bool mIsVisible;

		public bool IsVisible
		{
			get { return mIsVisible; }
			set
			{
				if( mIsVisible == value )
					return;
				mIsVisible = value;
				OnPropertyChanged( "IsVisible" );
			}
		}

		#endregion

		#region IsEnabled

		protected bool mIsEnabled;

		public bool IsEnabled
		{
			get { return mIsEnabled; }
			set
			{
				if( mIsEnabled == value )
					return;
				mIsEnabled = value;
				OnPropertyChanged( "IsEnabled" );
			}
		}

		#endregion

		#region CommandType

		/// <summary>
		/// Set once at construction and read-only afterwards.
		/// </summary>
		public ElementType CommandType { get; private set; }

		#endregion

		#region Events

		public event EventHandler ExecutingCommand;

		protected void RaiseExecutingCommand()
		{
			if( ExecutingCommand != null )
				ExecutingCommand( this, EventArgs.Empty );
		}

		public event EventHandler CommandExecuted;

		protected void RaiseCommandExecuted()
		{
			if( CommandExecuted != null )
				CommandExecuted( this, EventArgs.Empty );
		}

		public event EventHandler RequiresRefresh;

		protected void RaiseRequiresRefresh()
		{
			if( RequiresRefresh != null )
				RequiresRefresh( this, EventArgs.Empty );
		}

		#endregion

		protected CommonCommandViewModelBase( ElementType commandType )
		{
			CommandType = commandType;
		}
	}
}
