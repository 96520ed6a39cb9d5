/*
 * Shows the items of the first few selected stacks as a preview tab. When a session starts with
 * stacks selected, LoadItemsAsync adds one view model per distinct asset while holding the
 * operations lock, which this class does not declare. On application idle it then subscribes to
 * each stack's ItemsChanged and selects the first item. Later stack changes are queued to idle and
 * add or remove view models. Ending the session or disabling the tab unsubscribes, clears the
 * items and cancels any running load through ResetState.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.ViewModels.PreviewsPanel.StacksViewTab
{
    internal class StacksViewTabViewModel : AssetsTabPreviewsPanelViewModelBase<StackedItemViewModel>, IStacksViewTabViewModel, ISupportItemsSelection
    {
        /// <summary>
        /// Caps how many selected stacks OnStartSession loads; with eight stacks selected, only the
        /// first five reach LoadItemsAsync.
        /// </summary>
        private const Int32 MaxStacksToShow = 5;
        /// <summary>
        /// Stacks the handler is attached to; LoadItemsAsync sets it and ResetState needs it to
        /// unsubscribe before clearing it.
        /// </summary>
        private IEnumerable<ItemsStack> mStacks;

        internal IItemsManager ItemsManager { get; private set; }

        internal IDispatcherService Dispatcher { get; private set; }

        internal IItemTypeSystem ItemTypeSystem { get; private set; }

        internal IItemPreviewsCache ItemPreviewsCache { get; private set; }

        internal IWorkflowsContainer WorkflowsContainer { get; private set; }

        internal IItemPreviewsManager ItemPreviewsManager { get; private set; }

        internal IVersionControlSystem VersionControlSystem { get; private set; }

        internal IDragDropDataObjectManager DragDropDataObjectManager { get; private set; }

        internal IItemsContextMenuCommandsManager ItemsContextMenuCommandsManager { get; private set; }

        protected override String IconID
        {
            get { return "StackIconGeometry_2"; }
        }

        public override String ToolTip
        {
            get { return "Stacks"; }
        }

        public StacksViewTabViewModel(IItemsManager itemsManager,
                                      IDispatcherService dispatcher,
                                      IItemTypeSystem itemTypeSystem,
                                      ICurrentStateService stateService,
                                      IItemPreviewsCache itemPreviewsCache,
                                      IItemPreviewsManager itemPreviewsManager,
                                      IDragDropDataObjectManager dragDropDataObjectManager,
                                      IItemsContextMenuCommandsManager itemsContextMenuCommandsManager,
                                      IWorkflowsContainer workflowsContainer,
                                      IVersionControlSystem versionControlSystem) : base(stateService)
        {
            Dispatcher = dispatcher;
            ItemsManager = itemsManager;
            ItemTypeSystem = itemTypeSystem;
            ItemPreviewsCache = itemPreviewsCache;
            ItemPreviewsManager = itemPreviewsManager;
            DragDropDataObjectManager = dragDropDataObjectManager;
            ItemsContextMenuCommandsManager = itemsContextMenuCommandsManager;
            WorkflowsContainer = workflowsContainer;
            VersionControlSystem = versionControlSystem;
        }

        /// <summary>
        /// Projects selected view models to their assets and copies them into an array, so the
        /// caller holds a snapshot that later selection changes don't alter.
        /// </summary>
        public IEnumerable<IBaseItem> GetSelectedItems()
        {
            return SelectedItemsInternal.Select(vm => vm.Asset).ToArray();
        }

        protected override TabViewModelStatus GetStatusForSelection(ItemsSelectionSnapshot selectionSnapshot)
        {
            // The tab is offered with relevance 80 whenever at least one stack is selected,
            // whatever else the selection holds.
            if (selectionSnapshot.SelectedStacks.Any())
                return TabViewModelStatus.WithRelevance(80f);

            return TabViewModelStatus.NotAvailabe;
        }

        protected override void OnDisabled()
        {
            // Disabling runs the same cleanup as ending a session, so no subscription or load
            // outlives the tab's active state.
            base.OnDisabled();
            ResetState();
        }

        /// <summary>
        /// Loading starts only when stacks are selected. A cancellation raised after ResetState
        /// ends the method quietly, and any other failure is logged on a thread-pool thread instead
        /// of escaping this async void method.
        /// </summary>
        protected override async void OnStartSession(ItemsSelectionSnapshot selectionSnapshot)
        {
            base.OnStartSession(selectionSnapshot);

            if (selectionSnapshot.SelectedStacks.Any())
            {
                try
                {
                    // We can't load the assets for all selected items - the result would be just too many items.
                    await LoadItemsAsync(selectionSnapshot.SelectedStacks.Take(MaxStacksToShow));
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    await Task.Run(() => sybelio.Diagnostics.Log.Error(ex, "Error while loading assets from zip"));
                }
            }
        }

        protected override void OnEndSession()
        {
            base.OnEndSession();
            ResetState();
        }

        /// <summary>
        /// Loads stack by stack under the operations lock, then, still holding it, subscribes and
        /// selects on idle. A new token source is created on each call, and its token is passed to
        /// the lock wait, the loop and the idle callback.
        /// </summary>
        private async Task LoadItemsAsync(IEnumerable<ItemsStack> selectedStacks)
        {
            mStacks = selectedStacks;

            mCancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellation = mCancellationTokenSource.Token;
            using (IDisposable lockRelease = await mOperationsLock.AcquireLockAsync(cancellation))
            {
                foreach (ItemsStack stack in mStacks)
                {
                    cancellation.ThrowIfCancellationRequested();
                    await LoadItemsForStackAsync(stack, cancellation);
                }

                // Subscribing only after every stack's items are added means the handler deals
                // with changes from that point on. AddItemIfNotAlreadyAdded still filters any
                // asset that is already present.
                await Dispatcher.OnApplicationIdleAsync(() =>
                {
                    foreach (ItemsStack stack in mStacks)
                    {
                        stack.ItemsChanged += OnStackItemsChangedEventHandler;
                    }

                    // Select the first item - all the remaining preparation work will be done
                    // only when the actual preview becomes visible
                    var firstItem = mItems.FirstOrDefault();
                    if (firstItem != null)
                        firstItem.IsSelected = true;
                }, cancellation);
            }
        }

        /// <summary>
        /// Checks the token before each item so a cancel can stop partway through a stack; nothing
        /// inside is awaited, so the method runs to completion synchronously.
        /// </summary>
        private async Task LoadItemsForStackAsync(ItemsStack stack, CancellationToken cancellation)
        {
            foreach (ItemSupplyResult supplyResult in stack.Items)
            {
                cancellation.ThrowIfCancellationRequested();
                AddItemIfNotAlreadyAdded(supplyResult);
            }
        }

        private void ResetState()
        {
            // Unsubscribes before clearing mStacks, since it is the only record of the stacks the
            // handler is attached to; a second call finds it null and skips the loop.
            if (mStacks != null)
            {
                foreach (ItemsStack stack in mStacks)
                {
                    stack.ItemsChanged -= OnStackItemsChangedEventHandler;
                }
                mStacks = null;
            }

            ClearItems();
            CancelCurrentOperation();
        }

        /// <summary>
        /// Assets are matched by reference, so an asset shared by two stacks gets one view model.
        /// With stacks A{x,y} and B{y,z}, three view models are created: x, y and z.
        /// </summary>
        private void AddItemIfNotAlreadyAdded(ItemSupplyResult supplyResult)
        {
            if (!mItems.Any(i => ReferenceEquals(i.Asset, supplyResult.Result)))
                mItems.Add(new StackedItemViewModel(this, supplyResult.Result));
        }

        /// <summary>
        /// Removes and disposes the view model holding the same asset object; a result with no
        /// match is ignored.
        /// </summary>
        private void RemoveItem(ItemSupplyResult supplyResult)
        {
            var itemToRemove = mItems.FirstOrDefault(i => ReferenceEquals(i.Asset, supplyResult.Result));
            if (itemToRemove != null)
            {
                mItems.Remove(itemToRemove);
                itemToRemove.Dispose();
            }
        }

        private void OnStackItemsChangedEventHandler(Object sender, ItemsStackChangedEventArgs e)
        {
            // The change is applied on application idle, as in LoadItemsAsync, so mItems is
            // changed in the same place; actions other than ItemsAdded and ItemsRemoved do
            // nothing.
            Dispatcher.OnApplicationIdle(() =>
                                         {
                                             if (e.Action == ItemsStackChangeAction.ItemsAdded)
                                             {
                                                 foreach (ItemSupplyResult supplyResult in e.Items)
                                                 {
                                                     AddItemIfNotAlreadyAdded(supplyResult);
                                                 }
                                             }
                                             else if (e.Action == ItemsStackChangeAction.ItemsRemoved)
                                             {
                                                 foreach (ItemSupplyResult supplyResult in e.Items)
                                                 {
                                                     RemoveItem(supplyResult);
                                                 }
                                             }
                                         });
        }

        /// <summary>
        /// Returns every item's asset as an array snapshot, where GetSelectedItems returns only the
        /// selected ones.
        /// </summary>
        IEnumerable<IBaseItem> ISupportItemsSelection.GetItems()
        {
            return ItemsInternal.Select(s => s.Asset).ToArray();
        }

        void ISupportItemsSelection.SelectItem(IBaseItem item)
        {
            // Selects the view model holding this exact asset object and deselects all others; an
            // item not shown here leaves nothing selected.
            foreach (var itemViewModel in ItemsInternal)
            {
                itemViewModel.IsSelected = ReferenceEquals(itemViewModel.Asset, item);
            }
        }
    }
}
