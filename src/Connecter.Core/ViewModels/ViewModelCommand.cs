/*
 * Base view model for a titled command shown in the UI, wrapping a WPF command plus display state:
 * title, icon, tooltip, enabled, visible, ordering priority and an executing flag. Every
 * constructor chains into the full one, which stores the optional action and calculators; the
 * priority defaults to Double.MaxValue. When the command runs, ExecutingCommand fires,
 * ExecuteCommand sets IsExecuting around Execute, which calls the action, and CommandExecuted
 * fires afterwards even if the action throws. RefreshProperties re-reads the enabled state and
 * title from the calculators, then lets subclasses refresh their own state.
 */
using System;
using System.Windows.Input;
using sybelio.Presentation.WPF.Commands;
using JetBrains.Annotations;

namespace Connecter.ViewModels
{
    public class ViewModelCommand : BaseViewModel, IViewModelCommand
    {
        /// <summary>
        /// May be null; Execute then does nothing unless a subclass overrides it.
        /// </summary>
        protected Action mCommandAction;

		/// <summary>
		/// Read only by RefreshProperties. The wrapped command is created with no can-execute
		/// delegate.
		/// </summary>
		protected Func<Boolean> mIsEnabledCalculator;

		protected Func<String> mTitleCalculator;

	    protected String mTitle;

	    protected IconConfiguration mIconConfiguration;

	    protected String mTooltip;

	    protected Boolean mIsEnabled;

		protected Boolean mIsVisible = true;

		protected Double mOrderingPriority;

	    private Boolean mIsExecuting;

	    [CanBeNull]
	    public String Title
	    {
	        get { return mTitle; }
            set
            {
                if (String.Equals(mTitle, value)) return;
                mTitle = value;
                OnPropertyChanged(nameof(Title));
            }
	    }

	    [CanBeNull]
	    public IconConfiguration IconConfiguration
	    {
	        get { return mIconConfiguration; }
            set
            {
                // A null current icon is always replaced and announced, even when the new value is
                // also null. Any other icon is skipped only when the new value is equal by ==.
                if (mIconConfiguration != null && mIconConfiguration == value) return;
                mIconConfiguration = value;
                OnPropertyChanged(nameof(IconConfiguration));
            }
	    }

	    [CanBeNull]
	    public String Tooltip
	    {
	        get { return mTooltip; }
            set
            {
                if (String.Equals(mTooltip, value)) return;
                mTooltip = value;
                OnPropertyChanged(nameof(Tooltip));
            }
	    }

	    public Boolean IsEnabled
	    {
	        get { return mIsEnabled; }
            set
            {
                if (mIsEnabled == value) return;
                // Only IsEnabled raises a changing notification before the field is written, so
                // listeners can still read the old value.
                OnPropertyChanging(nameof(IsEnabled));
                mIsEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
	    }

	    public Double OrderingPriority
	    {
	        get { return mOrderingPriority; }
	        set
	        {
	            if (mOrderingPriority == value) return;
	            mOrderingPriority = value;
	            OnPropertyChanged(nameof(OrderingPriority));
	        }
	    }

	    public Boolean IsVisible
	    {
	        get { return mIsVisible; }
            set
            {
                if (mIsVisible == value) return;
                mIsVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
	    }

	    public Boolean IsExecuting
	    {
	        get { return mIsExecuting; }
	        set
	        {
	            if (mIsExecuting == value) return;
	            mIsExecuting = value;
	            OnPropertyChanged(nameof(IsExecuting));
	        }
	    }

	    private readonly DelegateCommand mCommand;

	    public ICommand Command => mCommand;

	    public event EventHandler ExecutingCommand;

	    public event EventHandler CommandExecuted;

		/// <summary>
		/// Protected, so only subclasses can create a command without an action.
		/// </summary>
		protected ViewModelCommand(String title, Boolean initialIsEnabled = true)
            : this(title, null, null, null, initialIsEnabled, Double.MaxValue)
        {
        }

        public ViewModelCommand(String title, Double orderingPriority)
            : this(title, null, null, null, true, orderingPriority)
        {
        } 

        public ViewModelCommand(String title, Action commandAction, Double orderingPriority)
            : this(title, commandAction, null, null, true, orderingPriority)
        {
        }
		
		public ViewModelCommand(String title, Action commandAction, Boolean initialIsEnabled = true)
			: this(title, commandAction, null, null, initialIsEnabled, Double.MaxValue)
		{
		}

		public ViewModelCommand(String title, Action commandAction, Func<Boolean> isEnabledCalculator, Boolean initialIsEnabled)
			: this(title, commandAction, isEnabledCalculator, null, initialIsEnabled, Double.MaxValue)
		{
		}

		public ViewModelCommand(String title, Action commandAction, Func<Boolean> isEnabledCalculator, Double orderingPriority)
			: this(title, commandAction, isEnabledCalculator, null, true, orderingPriority)
		{
		}

		/// <summary>
		/// Goes through the four-argument overload, so the command starts enabled with the default
		/// priority.
		/// </summary>
		public ViewModelCommand(String title, Action commandAction, Func<Boolean> isEnabledCalculator)
			: this(title, commandAction, isEnabledCalculator, null)
		{
		}

		public ViewModelCommand(String title, Action commandAction, Func<Boolean> isEnabledCalculator, Func<String> titleCalculator)
			: this(title, commandAction, isEnabledCalculator, titleCalculator, true, Double.MaxValue)
		{
		}

		public ViewModelCommand(String title, Action commandAction, Func<Boolean> isEnabledCalculator, Func<String> titleCalculator, Boolean initialIsEnabled, Double orderingPriority)
        {
            mTitle = title;
            mIsEnabled = initialIsEnabled;
            mOrderingPriority = orderingPriority;
            mCommandAction = commandAction;
            // The command calls ExecuteCommandAction, which wraps the overridable ExecuteCommand
            // in the two events.
            mCommand = new DelegateCommand(ExecuteCommandAction);
            mIsEnabledCalculator = isEnabledCalculator;
            mTitleCalculator = titleCalculator;
        }
		
		public void RefreshProperties()
		{
			if (mIsEnabledCalculator != null)
			{
				// Goes through the setter, so IsEnabled notifies only on a real change.
				IsEnabled = mIsEnabledCalculator();
			}

			if (mTitleCalculator != null)
			{
				Title = mTitleCalculator();
			}

		    // Runs after the base calculators, so subclass overrides see the refreshed IsEnabled
		    // and Title.
		    OnRefreshProperties();
		}

	    protected virtual void Execute()
	    {
	        mCommandAction?.Invoke();
	    }

        protected virtual void ExecuteCommand()
        {
            // Cleared in finally, so an action that throws still leaves IsExecuting false.
            // Overrides that skip this method lose the flag handling.
            IsExecuting = true;

            try
            {
                Execute();
            }
            finally
            {
                IsExecuting = false;
            }
        }

		protected virtual void OnRefreshProperties()
		{
		}

        private void ExecuteCommandAction()
        {
            // Raised before ExecuteCommand. CommandExecuted is raised in finally, so the two
            // events always pair up, and any exception still propagates to the caller afterwards.
            RaiseExecutingCommand();

            try
            {
                ExecuteCommand();
            }
            finally
            {
                RaiseCommandExecuted();
            }
        }

        private void RaiseExecutingCommand()
        {
            ExecutingCommand?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseCommandExecuted()
        {
            CommandExecuted?.Invoke(this, EventArgs.Empty);
        }
    }
}
