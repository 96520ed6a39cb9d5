/*
 * Narrows the items view to the selected items and then selects all of them. OnExecute collects
 * the selected file paths and runs an EnterIsolateViewAction. That action switches the state
 * service into isolated-view mode and waits for the view to finish supplying, loading and
 * filtering before calling SelectAllItems. Each wait is a one-shot event subscription that removes
 * itself, and each step re-checks that the mode is still isolated view.
 */
namespace Connecter.Model.Items.ContextMenuCommands
{
    using System.ComponentModel.Composition;
    using System.Linq;
    using Connecter.IO;
    using Connecter.Model.BusinessObjects;
    using Connecter.Model.Items;
    using Connecter.UI;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsContextMenuCommand))]
    internal class IsolateView : ItemsContextMenuCommandBase
    {
        private readonly IItemsView mItemsView;

        private readonly ICurrentStateService mCurrentStateService;

        [ImportingConstructor]
        public IsolateView(IItemsView itemsView, ICurrentStateService stateService)
            : base(CommandShortcuts.IsolateView)
        {
            this.mItemsView = itemsView;
            this.mCurrentStateService = stateService;
        }

        public override string ID => "IsolateView";

        public override double OrderingPriority => ItemsContextMenuCommandsOrdering.IsolateView;

        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.LocateAsset;

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            if (this.IsAvailable(ctx))
            {
                return CommandStatus.Enabled("Isolate View");
            }
            else
            {
                return CommandStatus.NotAvailable;
            }            
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            var itemPaths = ctx.SelectedItems.Select(r => r.Result.FilePath).ToArray();
            var action = new EnterIsolateViewAction(this.mItemsView, this.mCurrentStateService, itemPaths);
            action.Execute();
        }

        /// <summary>
        /// Outside isolated view, or with no current container, the command is offered. Inside it,
        /// the command is offered only if isolating would shrink the view. For example, 5 items
        /// shown with 2 selected gives true, and all 5 selected gives false. A view holding a
        /// single item gives false whatever is selected.
        /// </summary>
        private bool IsAvailable(ItemsContextMenuCommandContext ctx)
        {
            if (!this.mCurrentStateService.ItemsMode.IsIsolatedView())
            {
                return true;
            }

            IItemsContainer itemsContainer = this.mCurrentStateService.CurrentItemsContainer;
            if (itemsContainer == null)
            {
                return true;
            }

            return (itemsContainer.Count > 1) && itemsContainer.Count != ctx.SelectedItems.Count;
        }
    }

    internal class EnterIsolateViewAction
    {
        private readonly IItemsView mItemsView;

        private readonly ICurrentStateService mCurrentStateService;

        private readonly FilePath[] mItemPaths;

        public EnterIsolateViewAction(IItemsView itemsView, ICurrentStateService stateService, FilePath[] itemPaths)
        {
            this.mItemsView = itemsView;
            this.mCurrentStateService = stateService;
            this.mItemPaths = itemPaths;
        }

        /// <summary>
        /// The mode is entered first and SupplyEnded is subscribed afterwards, so selection waits
        /// for the view's SupplyEnded event.
        /// </summary>
        public void Execute()
        {
            this.mCurrentStateService.EnterIsolateViewItemsMode(this.mItemPaths);
            this.mItemsView.SupplyEnded += this.OnItemsViewSupplyEndedEventHandler;
        }

        private void OnItemsViewSupplyEndedEventHandler(object sender, System.EventArgs e)
        {
            // Unsubscribing first makes each handler run at most once, so later supplies do not
            // reselect everything.
            this.mItemsView.SupplyEnded -= this.OnItemsViewSupplyEndedEventHandler;

            // If the mode has left isolated view by now, the selection step is dropped.
            if (this.mCurrentStateService.ItemsMode != ItemsSupplyMode.IsolatedView)
            {
                return;
            }

            // While the view is loading or filtering, selection is deferred to the matching change
            // event instead of running now.
            if (this.mItemsView.IsLoading)
            {
                this.mItemsView.IsLoadingChanged += this.OnItemsViewIsLoadingChangedEventHandler;
                return;
            }

            if (this.mItemsView.IsFilteringItems)
            {
                this.mItemsView.IsFilteringItemsChanged += this.OnItemsViewIsFilteringItemsChangedEventHandler;
                return;
            }

            this.mItemsView.SelectAllItems();
        }

        private void OnItemsViewIsLoadingChangedEventHandler(object sender, System.EventArgs e)
        {
            // Same one-shot pattern. After a loading change, an active filter can still defer the
            // selection once more.
            this.mItemsView.IsLoadingChanged -= this.OnItemsViewIsLoadingChangedEventHandler;

            if (this.mCurrentStateService.ItemsMode != ItemsSupplyMode.IsolatedView)
            {
                return;
            }

            if (this.mItemsView.IsFilteringItems)
            {
                this.mItemsView.IsFilteringItemsChanged += this.OnItemsViewIsFilteringItemsChangedEventHandler;
                return;
            }

            this.mItemsView.SelectAllItems();
        }

        private void OnItemsViewIsFilteringItemsChangedEventHandler(object sender, System.EventArgs e)
        {
            this.mItemsView.IsFilteringItemsChanged -= this.OnItemsViewIsFilteringItemsChangedEventHandler;

            if (this.mCurrentStateService.ItemsMode != ItemsSupplyMode.IsolatedView)
            {
                return;
            }

            this.mItemsView.SelectAllItems();
        }
    }
}
