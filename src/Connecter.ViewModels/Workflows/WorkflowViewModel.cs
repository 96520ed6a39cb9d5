/*
 * Presents one workflow as a collapsible list of status view models, one per workflow status, and
 * keeps each status's item count current. RefreshItems takes the latest version of every
 * catalogued item, groups their statuses by status, and then updates or clears each status view
 * model on the dispatcher thread. The async lock keeps overlapping refreshes from interleaving.
 * Index-based navigation is served straight from the Statuses collection.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Threading;
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Connecter.Collections;
using sybelio.Collections;

namespace Connecter.ViewModels.Workflows
{
    class WorkflowViewModel : BaseViewModel, INavigatableCollection
    {
        internal WorkflowsViewModel Parent { get; private set; }
        internal Workflow Workflow { get; private set; }

        /// <summary>
        /// These services come from Parent, so they work only once the constructor has assigned
        /// Parent.
        /// </summary>
        internal IItemsManager ItemsManager { get { return Parent.ItemsManager; } }
        internal Services.IDispatcherService DispatcherService { get { return Parent.DispatcherService; } }
        internal ICurrentStateService CurrentStateService { get; private set; }
        internal ICataloguedItemsContainer CataloguedItemsContainer { get { return Parent.CataloguedItemsContainer; } }

        public string Name { get { return Workflow.Name; } }
        public ObservableCollectionEx<WorkflowStatusViewModel> Statuses { get; private set; }

        private readonly AsyncLock mAsyncLock = new AsyncLock();

        public WorkflowViewModel(WorkflowsViewModel parent, Workflow workflow)
        {
            Parent = parent;
            Workflow = workflow;

            // The status view models are built once, in the same order as workflow.Statuses, and
            // navigation indexes rely on that order.
            Statuses = new ObservableCollectionEx<WorkflowStatusViewModel>(workflow.Statuses.Select(s => new WorkflowStatusViewModel(this, s)));
        }

        private bool mIsCollapsed = true;
        public bool IsCollapsed
        {
            get
            {
                return mIsCollapsed;
            }
            set
            {
                // Skipping equal values avoids raising PropertyChanged when nothing changed; the
                // list starts collapsed.
                if (mIsCollapsed == value)
                {
                    return;
                }
                mIsCollapsed = value;
                OnPropertyChanged("IsCollapsed");
            }
        }

        internal async void RefreshItems()
        {
            // Holding the lock across both the grouping and the dispatcher update makes each
            // refresh finish before the next one starts.
            using (await mAsyncLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // Grouping by the status itself makes each list hold one entry per item currently
                // in that status, for example two items in the same status give a list of two.
                var dictionary = CataloguedItemsContainer.EnumerableLastVersions().SelectMany(i => i.Statuses).ToDictionaryOfList(i => i, null);

                await DispatcherService.SendWorkAsync(() =>
                {
                    foreach (WorkflowStatusViewModel status in Statuses)
                    {
                        List<Status> items = null;
                        if (dictionary.TryGetValue(status.Status, out items))
                        {
                            status.RefreshItemsCount(items);
                        }
                        else
                        {
                            // A status with no items is cleared so an earlier count does not
                            // linger.
                            status.ClearItemsCount();
                        }
                    }

                }, DispatcherPriority.Normal).ConfigureAwait(false);
            }
        }

        int INavigatableCollection.Count { get { return Statuses.Count; } }

        INavigatableCollectionItem INavigatableCollection.GetByIndex(int index)
        {
            return Statuses[index];
        }

        int INavigatableCollection.IndexOf(INavigatableCollectionItem item)
        {
            // A direct cast is used, so an item of any other type throws InvalidCastException.
            return Statuses.IndexOf((WorkflowStatusViewModel)item);
        }
    }
}
