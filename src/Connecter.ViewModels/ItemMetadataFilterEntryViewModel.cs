/*
 * Wraps one dynamic filter plugin entry for binding and keeps the view model's IsActive and the
 * entry's active state in step in both directions. Setting IsActive here calls Activate or
 * Deactivate on the entry and tells the parent filter view model. An IsActive change raised by the
 * entry is posted to the dispatcher and copied back. Both paths share one EventCascadeGuard
 * instance.
 */
namespace Connecter.ViewModels
{
    using System.ComponentModel;

    using Connecter.Model;

    internal class ItemMetadataFilterEntryViewModel : BaseViewModel
    {
        private readonly EventCascadeGuard mPropertyChangeGuard = new EventCascadeGuard();

        private bool mIsActive;

        public ItemMetadataFilterEntryViewModel(ItemMetadataFilterViewModel parent, IDynamicFilterPluginEntry entry)
        {
            Parent = parent;
            Entry = entry;

            // This subscription is removed in OnDispose.
            Entry.PropertyChanged += OnEntryPropertyChangedEventHandler;
        }

        internal ItemMetadataFilterViewModel Parent { get; private set; }

        internal IDynamicFilterPluginEntry Entry { get; private set; }

        internal Services.IDispatcherService DispatcherService
        {
            get { return Parent.DispatcherService; }
        }

        public string Name
        {
            get { return Entry.DisplayName; }
        }

        public bool IsActive
        {
            get
            {
                return mIsActive;
            }

            set
            {
                if (mIsActive == value)
                {
                    return;
                }

                mIsActive = value;
                OnPropertyChanged("IsActive");
                OnIsActiveChanged();
            }
        }

        private void OnEntryPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            mPropertyChangeGuard.Guard(() =>
                {
                    if (e.PropertyName == "IsActive")
                    {
                        // BeginInvoke queues the copy at WPF's ApplicationIdle priority, so
                        // IsActive is read from the entry later rather than inside the entry's
                        // event. Assigning it runs OnIsActiveChanged when the value differs, which
                        // calls Activate or Deactivate and notifies the parent again.
                        DispatcherService.BeginInvoke(
                            () =>
                                {
                                    IsActive = Entry.IsActive;
                                }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
                        return;
                    }
                });
        }

        private void OnIsActiveChanged()
        {
            mPropertyChangeGuard.ActivateFor(
                () =>
                    {
                        if (IsActive)
                        {
                            Entry.Activate();
                        }
                        else
                        {
                            Entry.Deactivate();
                        }

                        Parent.OnEntryIsActiveChanged(this);
                    });
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            Entry.PropertyChanged -= OnEntryPropertyChangedEventHandler;
        }
    }
}
