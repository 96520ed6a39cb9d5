using System.ComponentModel;
using Connecter.Model;

namespace Connecter.ViewModels
{
    /// <summary>
    /// A filter button over one filter plugin: IsActive reads the plugin and activates or
    /// deactivates it, and the plugin's property changes are passed on to the view.
    /// </summary>
    internal abstract class ItemsFilterViewModelBase : FilterViewModelBase
    {
        protected readonly ItemsFiltersViewModelBase mContainingVM;
        private bool mSelectAll;

        public IItemsFilterPlugin Filter { get; private set; }

        public override bool IsActive
        {
            get { return Filter.IsActive; }
            set
            {
                if (value)
                {
                    Filter.Activate();
                }
                else
                {
                    Filter.Deactivate();
                }
            }
        }

        public bool IsInverted
        {
            get { return Filter.IsInverted; }
        }

        public bool SelectAll
        {
            get { return mSelectAll; }
            set
            {
                if (mSelectAll == value)
                    return;

                mSelectAll = value;
                OnPropertyChanged("SelectAll");
                OnSelectAllChanged();
            }
        }

        protected ItemsFilterViewModelBase(IItemsFilterPlugin filter, ItemsFiltersViewModelBase containingVM)
        {
            Filter = filter;
            mContainingVM = containingVM;
            DisplayName = filter.DisplayName;
            OrderingPriority = filter.OrderingPriority;

            // Removed again in OnDispose.
            Filter.PropertyChanged += OnFilterPropertyChangedEventHandler;
        }

        protected virtual void OnSelectAllChanged()
        {
        }

        protected virtual void OnFilterIsActiveChanged()
        {
            OnPropertyChanged("IsActive");
        }

        protected virtual void OnFilterPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsActive")
            {
                OnFilterIsActiveChanged();
            }
            else if (e.PropertyName == "IsInverted")
            {
                OnPropertyChanged("IsInverted");
            }
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            Filter.PropertyChanged -= OnFilterPropertyChangedEventHandler;
        }
    }
}
