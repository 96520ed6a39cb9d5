/*
 * Binds a setting view to one property of a target object through reflection, with TValue as the
 * property's type. Value reads and writes the property on every access. StringValue converts text
 * into Value with the property type's TypeConverter, and both log conversion or setter failures
 * instead of throwing. An optional action button is described by ActionButtonInfo, and
 * ExecuteActionCommand, created in the constructor, runs its Action. IsVisible and IsReadOnly are
 * plain flags that raise change notifications only when their value changes.
 */
namespace Connecter.ViewModels
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.Windows.Input;

    using sybelio.Diagnostics;
    using sybelio.Presentation.WPF.Commands;

    using Connecter.Extensibility;

    /// <summary>
    /// Abstract base class of all setting view models.
    /// </summary>
    public abstract class SettingViewModelBase<TValue> : SettingViewModelBase
    {
        #region Protected Members

        /// <summary>
        /// Target object and property come from the descriptor; Value always goes through them, so
        /// no value is cached.
        /// </summary>
        protected readonly object mObject;
        protected readonly PropertyInfo mPropertyInfo;

        /// <summary>
        /// Settings start visible, and also editable, since mIsReadOnly defaults to false.
        /// </summary>
        private bool mIsVisible = true;
        private SettingActionButtonInfo mActionButtonInfo;
        private bool mIsReadOnly;
        private DelegateCommand mExecuteActionCommand;

        #endregion Protected Members

        #region Properties

        public SettingActionButtonInfo ActionButtonInfo
        {
            get
            {
                return this.mActionButtonInfo;
            }

            set
            {
                // HasAction and ActionButtonText notifications are raised on every set, even when
                // the same info is assigned again.
                this.mActionButtonInfo = value;
                this.OnPropertyChanged("HasAction");
                this.OnPropertyChanged("ActionButtonText");
            }
        }

        public string StringValue
        {
            get { return this.Value.ToString(); }

            set
            {
                try
                {
                    // For an IntegerSettingViewModel, the text "42" converts to the int 42 and
                    // goes through the Value setter. Text that fails to convert is logged and
                    // Value stays unchanged. No StringValue notification is raised here, only
                    // Value's.
                    TypeConverter convert = TypeDescriptor.GetConverter(this.mPropertyInfo.PropertyType);
                    this.Value = (TValue)convert.ConvertFromString(value);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while trying to convert {0} to {1}", value, this.mPropertyInfo.GetType().FullName);
                }
            }
        }

        public TValue Value
        {
            // Changes made to the property outside this view model are picked up on read, but they
            // raise no notification.
            get { return (TValue)this.mPropertyInfo.GetValue(this.mObject); }

            set
            {
                try
                {
                    // If the property setter throws, the error is logged and no Value notification
                    // is raised.
                    this.mPropertyInfo.SetValue(this.mObject, value);
                    this.OnPropertyChanged("Value");
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while setting value for {0}", this.mPropertyInfo);
                }
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return this.mIsReadOnly;
            }

            set
            {
                if (this.mIsReadOnly == value)
                    return;

                this.mIsReadOnly = value;
                this.OnPropertyChanged("IsReadOnly");
            }
        }

        public bool IsVisible
        {
            get
            {
                return this.mIsVisible;
            }

            set
            {
                if (this.mIsVisible == value)
                    return;

                this.mIsVisible = value;
                this.OnPropertyChanged("IsVisible");
            }
        }

        public string ActionButtonText
        {
            // Only usable when HasAction is true, because it reads the info object directly.
            get { return this.mActionButtonInfo.ActionButtonText; }
        }

        public bool HasAction
        {
            get { return this.mActionButtonInfo != null; }
        }

        public ICommand ExecuteActionCommand
        {
            get { return this.mExecuteActionCommand; }
        }

        #endregion Properties

        #region Construction

        protected SettingViewModelBase(SettingDescriptor descriptor)
            : base(descriptor)
        {
            this.mObject = descriptor.TargetObject;
            this.mPropertyInfo = descriptor.PropertyInfo;
            // The command exists even when no action button info has been set.
            this.mExecuteActionCommand = new DelegateCommand(this.ExecuteAction);
        }

        #endregion Construction

        #region Private Methods

        /// <summary>
        /// Runs the Action of ActionButtonInfo when that Action is not null; ActionButtonInfo
        /// itself must already be set.
        /// </summary>
        private void ExecuteAction()
        {
            //Invoke action associated with action button, if exist
            if (this.mActionButtonInfo.Action != null)
            {
                this.mActionButtonInfo.Action.Invoke();
            }
        }

        #endregion Private Methods
    }
}
