/*
 * Breadcrumb entry for one selected item collection, showing its name and keeping it current
 * through the collection's PropertyChanged event. Name updates are queued on the parent's
 * dispatcher at application idle, and the subscription is removed on dispose.
 */
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using System.ComponentModel;

namespace Connecter.ViewModels.Items
{
    internal class CollectionBreadcrumbViewModel : BaseViewModel
    {
        private readonly ItemCollectionsBreadcrumbViewModel mParent;

        internal IDispatcherService Dispatcher => mParent.Dispatcher;
        internal IItemsCollection Collection { get; private set; }
        private string mName;
        public string Name
        {
            get => mName;
            set
            {
                if (string.Equals(mName, value))
                {
                    return;
                }
                mName = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public CollectionBreadcrumbViewModel(
            ItemCollectionsBreadcrumbViewModel parent,
            IItemsCollection collection)
        {
            mParent = parent;
            Collection = collection;
            // The name is copied once; later changes are picked up only through the handler below.
            mName = collection.Name;
            Collection.PropertyChanged += OnCollectionPropertyChangedEventHandler;
        }

        private void OnCollectionPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Collection.Name))
            {
                // The new name is read from Collection when the idle callback runs, not when the
                // event fires.
                Dispatcher.OnApplicationIdle(() =>
                {
                    Name = Collection.Name;
                });
            }
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            Collection.PropertyChanged -= OnCollectionPropertyChangedEventHandler;
        }
    }
}
