namespace Connecter.ViewModels
{
    /// <summary>
    /// Base of the filter buttons and of their drop-down entries: a name, an ordering priority
    /// (ByOrderingPriorityItemsFiltersComparer sorts by it, then by name), visibility, the active
    /// state and whether its drop-down is open.
    /// </summary>
    internal abstract class FilterViewModelBase : BaseViewModel
    {
        private string mDisplayName;
        private double mOrderingPriority;
        private bool mIsVisible = true;
        private bool mIsDropDownOpen;

        public string DisplayName
        {
            get { return mDisplayName; }
            protected set
            {
                if (mDisplayName == value)
                    return;

                mDisplayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        public double OrderingPriority
        {
            get { return mOrderingPriority; }
            protected set
            {
                if (mOrderingPriority == value)
                    return;

                mOrderingPriority = value;
                OnPropertyChanged("OrderingPriority");
            }
        }

        public bool IsVisible
        {
            get { return mIsVisible; }
            protected set
            {
                if (mIsVisible == value)
                    return;

                mIsVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        public abstract bool IsActive { get; set; }

        public bool IsDropDownOpen
        {
            get { return mIsDropDownOpen; }
            set
            {
                if (mIsDropDownOpen == value)
                    return;

                mIsDropDownOpen = value;
                OnPropertyChanged("IsDropDownOpen");
                OnIsDropDownOpenChanged();
            }
        }

        protected virtual void OnIsDropDownOpenChanged()
        {
        }
    }
}
