using System;
using System.Windows.Input;
using sybelio.ComponentModel;

using sybelio.Presentation.WPF.Commands;


namespace Connecter.ViewModels
{
    /// <summary>
    /// Base class of a command that executes when it is clicked on.
    /// </summary>
    /// <remarks>
    /// When subclassing this control, you should override the Execute method.
    /// All command-specific initialisation should be done is the subclass constructor.
    /// </remarks>
    public abstract class ViewModelCommandBase : NotifyingPropertyChangeObject, IViewModelCommand
    {
        private string mTitle;
        private bool mIsEnabled;
        private bool mIsVisible;
        private string mTooltip;

        /// <summary>
        /// When overridden in a derived class, executes the actions that should be done when the command is clicked on.
        /// </summary>
        protected abstract void Execute();

        /// <summary>
        /// Gets the title for the command.
        /// </summary>
        public string Title
        {
            get { return mTitle; }
            protected set
            {
                // The static String.Equals accepts null on either side and compares ordinally. An
                // unchanged value raises no notification.
                if (String.Equals(mTitle, value)) return;
                mTitle = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this command is enabled or not.
        /// </summary>
        public bool IsEnabled
        {
            get { return mIsEnabled; }
            protected set
            {
                if (mIsEnabled == value) return;
                mIsEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this command is visible or not.
        /// </summary>
        public bool IsVisible
        {
            get { return mIsVisible; }
            protected set
            {
                if (mIsVisible == value) return;
                mIsVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        /// <summary>
        /// Gets a command that can be executed.
        /// </summary>
        public ICommand Command { get; private set; }

        /// <summary>
        /// Gets a value indicating how the command should be displayed in an ordered list. A command with a high priority value should be displayed below those with lower priority values.
        /// </summary>
        public virtual double OrderingPriority
        {
            get
            {
                // A command that does not override this sorts after every command that returns a
                // smaller value.
                return Double.MaxValue;
            }
        }

        /// <summary>
        /// Gets or sets the command tooltip that is displayed when the user hovers the mouse above the command.
        /// </summary>
        public string Tooltip
        {
            get
            {
                return mTooltip;
            }
            // Unlike the other display properties, the tooltip can be set from outside the class.
            set
            {
                if (String.Equals(mTooltip, value)) return;
                mTooltip = value;
                OnPropertyChanged(nameof(Tooltip));
            }
        }

        /// <summary>
        /// Occurs when the command is about to be executed.
        /// </summary>
        public event EventHandler ExecutingCommand;

        /// <summary>
        /// Occurs when the command has been executed.
        /// </summary>
        public event EventHandler CommandExecuted;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelCommandBase"/> class.
        /// </summary>
        /// <param name="isVisible">A value indicating whether the command is visible or not.</param>
        /// <param name="isEnabled">A value indicating whether the command is enabled or not.</param>
        public ViewModelCommandBase(bool isVisible = true, bool isEnabled = true)
            : this(null, isVisible, isEnabled)
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewModelCommandBase"/> class.
        /// </summary>
        /// <param name="title">The title of the command.</param>
        /// <param name="isVisible">A value indicating whether the command is visible or not.</param>
        /// <param name="isEnabled">A value indicating whether the command is enabled or not.</param>
        public ViewModelCommandBase(string title, bool isVisible = true, bool isEnabled = true)
        {
            // Backing fields are set directly, so construction raises no PropertyChanged
            // notifications.
            mTitle = title;
            mIsVisible = isVisible;
            mIsEnabled = isEnabled;
            // The bound command runs ExecuteAction, so invoking it from the UI raises the same
            // before and after events as ExecuteCommand.
            Command = new DelegateCommand(ExecuteAction);
        }

        /// <summary>
        /// Forces properties that are dependent on other properties to be refreshed.
        /// </summary>
        public virtual void RefreshProperties()
        {

        }

        /// <summary>
        /// Raises the <see cref="ExecutingCommand"/> event.
        /// </summary>
        protected void RaiseExecutingCommand()
        {
            // The handler list is copied to a local first, so an unsubscribe on another thread
            // between the null check and the call cannot cause a NullReferenceException.
            EventHandler temp = ExecutingCommand;
            if (temp != null) temp(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="CommandExecuted"/> event.
        /// </summary>
        protected void RaiseCommandExecuted()
        {
            EventHandler temp = CommandExecuted;
            if (temp != null) temp(this, EventArgs.Empty);
        }

        /// <summary>
        /// Executes the action that carries out the command.
        /// </summary>
        protected void ExecuteCommand()
        {
            // Lets a subclass run the command from code with the same event sequence as a click.
            ExecuteAction();
        }

        private void ExecuteAction()
        {
            // This is raised outside the try, so if an ExecutingCommand handler throws, Execute
            // never runs and CommandExecuted is not raised.
            RaiseExecutingCommand();
            try
            {
                // A finally block raises CommandExecuted even when Execute throws, so listeners
                // paired with ExecutingCommand always see a matching end. The exception still
                // propagates to the caller afterwards.
                Execute();
            }
            finally
            {
                RaiseCommandExecuted();
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        ///   <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // To be implemented by subclass
        }
        #region IDisposable Members
        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // This stops the finalizer of any subclass that declares one from running again after
            // an explicit Dispose.
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable Members
    }
}
