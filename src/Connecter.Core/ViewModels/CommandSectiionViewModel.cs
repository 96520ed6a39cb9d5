/*
 * Holds one section of a command menu, with display state for visibility, separator and ordering.
 * The static Create overloads build the generic subclass in one of two ways: from a CommandSection
 * whose commands become view-models through CommandViewModelFactory, or from a section type with
 * ready-made view-models or none. The section's events carry the command view-model in
 * SingleValueEventArgs, so a listener such as a command group can tell which command ran.
 */
using System;
using System.Collections.Generic;
using Connecter.Common;
using Connecter.Model;
using Connecter.Services;
using sybelio;

namespace Connecter.ViewModels
{
	public abstract class CommandSectiionViewModel : BaseViewModel, IOrderable
	{
		public static CommandSectiionViewModel<TCommandContext> Create<TCommandContext>(
			IDispatcherService dispatcherService,
			ICommandViewModelsParent<TCommandContext> parent,
			CommandSection<ICommonCommand> section )
			where TCommandContext : class
		{
			return new CommandSectiionViewModel<TCommandContext>(
				section.CommandType,
				CommandViewModelFactory.Create(
					dispatcherService,
					parent,
					section.Commands ) );
		}

		public static CommandSectiionViewModel<TCommandContext> Create<TCommandContext>( ElementType sectionType ) where TCommandContext : class
		{
			return new CommandSectiionViewModel<TCommandContext>( sectionType );
		}

		public static CommandSectiionViewModel<TCommandContext> Create<TCommandContext>( ElementType sectionType, params ICommonCommandViewModel<TCommandContext>[] commands ) where TCommandContext : class
		{
			return new CommandSectiionViewModel<TCommandContext>( sectionType, commands );
		}

		public static CommandSectiionViewModel<TCommandContext> Create<TCommandContext>( ElementType sectionType, IEnumerable<ICommonCommandViewModel<TCommandContext>> commands ) where TCommandContext : class
		{
			return new CommandSectiionViewModel<TCommandContext>( sectionType, commands );
		}

		/// <summary>
		/// Starts false; the owning group reads it to find the last visible section.
		/// </summary>
		private bool mIsVisible;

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

		/// <summary>
		/// Starts true; the owning group turns it off only for the last visible section.
		/// </summary>
		private bool mShowSeparator = true;

		public bool ShowSeparator
		{
			get { return mShowSeparator; }
			set
			{
				if( mShowSeparator == value )
					return;
				mShowSeparator = value;
				OnPropertyChanged( "ShowSeparator" );
			}
		}

		private double mOrderingPriority;

		public double OrderingPriority
		{
			get { return mOrderingPriority; }
			set
			{
				if( mOrderingPriority == value )
					return;
				mOrderingPriority = value;
				OnPropertyChanged( "OrderingPriority" );
			}
		}

		/// <summary>
		/// Fixed at construction; its OrderingPriority seeds this section's OrderingPriority.
		/// </summary>
		public ElementType SectionType { get; private set; }

		#region Events

		public event SingleValueArgsEventHandler<ICommonCommandViewModel> ExecutingCommand;

		protected void RaiseExecutingCommand( ICommonCommandViewModel command )
		{
			if( ExecutingCommand != null )
				ExecutingCommand( this, new SingleValueEventArgs<ICommonCommandViewModel>( command ) );
		}

		public event SingleValueArgsEventHandler<ICommonCommandViewModel> CommandExecuted;

		protected void RaiseCommandExecuted( ICommonCommandViewModel command )
		{
			if( CommandExecuted != null )
				CommandExecuted( this, new SingleValueEventArgs<ICommonCommandViewModel>( command ) );
		}

		public event EventHandler RequiresRefresh;

		protected void RaiseRequiresRefresh()
		{
			if( RequiresRefresh != null )
				RequiresRefresh( this, EventArgs.Empty );
		}

		#endregion

		protected CommandSectiionViewModel( ElementType sectionType )
		{
			SectionType = sectionType;
			// Taken from the section type at first, but the setter can override it later.
			mOrderingPriority = SectionType.OrderingPriority;
		}
	}
}
