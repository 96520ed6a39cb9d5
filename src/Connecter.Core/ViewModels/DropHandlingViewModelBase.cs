using System.Windows;
using System.Windows.Input;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels
{
    ///<summary>
    ///Support for drag and drop handling
    ///</summary>
    public class DropHandlingViewModelBase : BaseViewModel
    {
        private bool mIsInDropMode;
        private bool mIsProcessingDrop;
        private DelegateCommand<DataObject> mEnterDropModeCommand;
        private DelegateCommand<DataObject> mDragOverCommand;
        private DelegateCommand mLeaveDropModeCommand;
        private DelegateCommand<DataObject> mCompleteDropCommand;

        ///<summary>
        ///Returns true if in drop mode, false otherwise.
        ///</summary>
        public bool IsInDropMode
        {
            get { return mIsInDropMode; }
            set
            {
                if (mIsInDropMode == value) return;
                mIsInDropMode = value;
                OnPropertyChanged("IsInDropMode");
            }
        }
        ///<summary>
        ///Returns true if a drop has been dropped, but is being processed, false otherwise.
        ///</summary>
        public bool IsProcessingDrop
        {
            get { return mIsProcessingDrop; }
            set
            {
                if (mIsProcessingDrop == value) return;
                mIsProcessingDrop = value;
                OnPropertyChanged("IsProcessingDrop");
            }
        }

        /// <summary>
        /// Returns the command to enter drop mode.
        /// </summary>
        /// <value>The enter drop mode command.</value>
        public ICommand EnterDropModeCommand
        {
            get
            {
                // Created lazily and cached, so bindings always receive the same command instance.
                return mEnterDropModeCommand ?? (mEnterDropModeCommand = new DelegateCommand<DataObject>(EnterDropModeAction, CanEnterDropMode));
            }
        }

        private void EnterDropModeAction(DataObject data)
        {
            // The flag is set before the override runs, so EnterDropMode already sees IsInDropMode
            // true.
            IsInDropMode = true;
            EnterDropMode(data);
        }

        ///<summary>
        ///To be overridden to handle entering drop mode
        ///</summary>
        ///<param name="data"></param>
        protected virtual void EnterDropMode(DataObject data)
        {
        }

        ///<summary>
        ///Returns true if the drop can be entered.
        ///</summary>
        ///<param name="data"></param>
        ///<returns></returns>
        protected virtual bool CanEnterDropMode(DataObject data) { return false; }

        /// <summary>
        /// Gets the drag over command.
        /// </summary>
        /// <value>The drag over command.</value>
        public ICommand DragOverCommand
        {
            // No can-execute predicate: drag-over always runs OnDragOver.
            get { return mDragOverCommand ?? (mDragOverCommand = new DelegateCommand<DataObject>(DragOverCommandAction)); }
        }

        private void DragOverCommandAction(DataObject data)
        {
            OnDragOver(data);
        }

        /// <summary>
        /// On drag over.
        /// </summary>
        /// <param name="data"></param>
        protected virtual void OnDragOver(DataObject data)
        {

        }

        /// <summary>
        /// Gets the <see cref="DelegateCommand"/> that is executed when the user leaves drop mode.
        /// </summary>
        public ICommand LeaveDropModeCommand
        {
            get
            {
                return mLeaveDropModeCommand ?? (mLeaveDropModeCommand = new DelegateCommand(LeaveDropModeAction, CanLeaveDropMode));
            }
        }

        private void LeaveDropModeAction()
        {
            // The flag is cleared before the override runs, mirroring entry order.
            IsInDropMode = false;
            LeaveDropMode();
        }

        ///<summary>
        ///To be overridden to allow leaving focus of drop control.
        ///</summary>
        protected virtual void LeaveDropMode()
        { }

        /// <summary>
        /// Override this to return a value indicating whether the focus leave action is valid.
        /// </summary>
        /// <returns></returns>
        protected virtual bool CanLeaveDropMode()
        { return true; }

        /// <summary>
        /// The <see cref="DelegateCommand"/> that is executed when a drop action is completed.
        /// </summary>
        public ICommand CompleteDropCommand
        {
            get
            {
                // The command completes the drop without changing IsInDropMode or
                // IsProcessingDrop; a derived class must manage those.
                return mCompleteDropCommand ?? (mCompleteDropCommand = new DelegateCommand<DataObject>(CompleteDrop, CanCompleteDrop));
            }
        }

        /// <summary>
        /// To be overridden to handle completing drop action.
        /// </summary>
        /// <param name="data"></param>
        protected virtual void CompleteDrop(DataObject data)
        {

        }

        /// <summary>
        /// To be overridden to return a value indicating whether the drop action is valid.
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        protected virtual bool CanCompleteDrop(DataObject data)
        { return false; }
    }
}
