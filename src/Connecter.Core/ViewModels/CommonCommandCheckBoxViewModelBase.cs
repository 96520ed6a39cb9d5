namespace Connecter.ViewModels
{
    using Connecter.Model;

    /// <summary>
    /// Base class for common commands view models that uses checkboxes.
    /// </summary>
    public abstract class CommonCommandCheckBoxViewModelBase : CommonCommandViewModelBase
    {
        #region Protected Members

        /// <summary>
        /// Backing field for IsChecked; derived classes may set it directly to change the state
        /// without raising PropertyChanged or OnIsCheckedChanged.
        /// </summary>
        protected bool mIsChecked;

        #endregion Protected Members

        #region Properties

        /// <summary>
        /// Gets whether the menu item is checked or not.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                return this.mIsChecked;
            }

            set
            {
                // Assigning the current value is a no-op, so bindings that echo the value back do
                // not trigger the hook twice.
                if (this.mIsChecked == value)
                    return;

                this.mIsChecked = value;
                this.OnPropertyChanged("IsChecked");

                // Runs after PropertyChanged, so an override sees the new value already published
                // to the view.
                this.OnIsCheckedChanged();
            }
        }

        #endregion Properties

        #region Virtual Methods

        protected virtual void OnIsCheckedChanged()
        {
        }

        #endregion Virtual Methods
    }
}
