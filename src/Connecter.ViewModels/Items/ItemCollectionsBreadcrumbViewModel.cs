/*
 * Holds the breadcrumb entries for the collections currently selected in the current state
 * service. Show builds one CollectionBreadcrumbViewModel per selected collection and raises a
 * change for the whole list; Reset disposes them and replaces the list with an empty one. Show
 * does not dispose earlier entries, so calling Reset first releases their collection
 * subscriptions.
 */
using Connecter.Model;
using Connecter.Services;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.ViewModels.Items
{
    internal class ItemCollectionsBreadcrumbViewModel : BaseViewModel
    {
        internal IDispatcherService Dispatcher { get; private set; }
        internal ICurrentStateService CurrentStateService { get; private set; }

        public IEnumerable<CollectionBreadcrumbViewModel> Collections
        {
            get
            {
                return mCollections;
            }
            set
            {
                mCollections = value;
                OnPropertyChanged(nameof(Collections));
            }
        }
        private IEnumerable<CollectionBreadcrumbViewModel> mCollections = Enumerable.Empty<CollectionBreadcrumbViewModel>();

        public ItemCollectionsBreadcrumbViewModel(
            IDispatcherService dispatcher,
            ICurrentStateService currentStateService)
        {
            Dispatcher = dispatcher;
            CurrentStateService = currentStateService;
        }

        internal void Reset()
        {
            // With no entries there is nothing to dispose, and skipping the assignment avoids a
            // needless Collections change notification.
            if (Collections.Any())
            {
                foreach (var collection in Collections)
                {
                    collection.Dispose();
                }
                Collections = Enumerable.Empty<CollectionBreadcrumbViewModel>();
            }
        }

        internal void Show()
        {
            Collections = CurrentStateService
                .CollectionsSelection
                .Items
            .Select(i => new CollectionBreadcrumbViewModel(this, i))
                .ToArray();
        }
    }
}
