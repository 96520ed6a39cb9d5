/*
 * Tracks a drag-and-drop cycle with two flags and three lazily created commands: enter drop mode,
 * leave drop mode and complete the drop. Subclasses override the Can... and ...Action hooks. As
 * written, entering and completing are refused and completing does nothing, while leaving is
 * always allowed and clears IsInDropMode. This class only stores and announces IsProcessingDrop;
 * nothing here sets it.
 */
using System;
using System.Windows;
using System.Windows.Input;
using sybelio.Presentation.WPF.Commands;
using JetBrains.Annotations;

namespace Connecter.ViewModels
{
	public class DropHandlingViewModelCommand : ViewModelCommand
	{
		private Boolean mIsInDropMode;

		private Boolean mIsProcessingDrop;

		public DropHandlingViewModelCommand([NotNull] String title, Boolean initialIsEnabled = true)
			: base(title, initialIsEnabled)
		{
		}

		public Boolean IsInDropMode
		{
			get { return mIsInDropMode; }
			set
			{
				if (mIsInDropMode == value) return;
				mIsInDropMode = value;
				OnPropertyChanged(nameof(IsInDropMode));
			}
		}

		public Boolean IsProcessingDrop
		{
			get { return mIsProcessingDrop; }
			set
			{
				if (mIsProcessingDrop == value) return;
				mIsProcessingDrop = value;
				OnPropertyChanged(nameof(IsProcessingDrop));
			}
		}

		private DelegateCommand<DataObject> mEnterDropModeCommand;

		/// <summary>
		/// Created on first read and reused after that, so bindings always get the same instance.
		/// The data object from the view goes to both the check and the action.
		/// </summary>
		public ICommand EnterDropModeCommand => mEnterDropModeCommand 
			?? ( mEnterDropModeCommand = new DelegateCommand<DataObject>( EnterDropModeAction, CanEnterDropMode ) );

		protected virtual void EnterDropModeAction( [CanBeNull] DataObject data )
		{
			IsInDropMode = true;
		}

		protected virtual Boolean CanEnterDropMode( [CanBeNull] DataObject data )
		{
			// False by default, so the enter command stays unavailable unless a subclass overrides
			// this.
			return false;
		}

		private DelegateCommand mLeaveDropModeCommand;

		public ICommand LeaveDropModeCommand => mLeaveDropModeCommand 
			?? ( mLeaveDropModeCommand = new DelegateCommand( LeaveDropModeAction, CanLeaveDropMode ) );

		protected virtual void LeaveDropModeAction()
		{
			IsInDropMode = false;
		}

		protected virtual Boolean CanLeaveDropMode()
		{
			return true;
		}

		private DelegateCommand<DataObject> mCompleteDropCommand;

		public ICommand CompleteDropCommand
		{
			get { return mCompleteDropCommand 
			?? ( mCompleteDropCommand = new DelegateCommand<DataObject>( CompleteDropAction, CanCompleteDrop ) ); }
		}

		protected virtual void CompleteDropAction( [CanBeNull] DataObject data )
		{
		}

		protected virtual Boolean CanCompleteDrop( [CanBeNull] DataObject data )
		{
			return false;
		}
	}
}
