/*
 * A shared MEF context-menu command that removes the selected items' file paths from the isolated
 * view held by the current-state service. GetStatus enables it only in isolated-view mode, when
 * the view holds more than one item and the selection size differs from the view's size. OnExecute
 * passes the paths straight to the service.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace Connecter.Model.Items
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsContextMenuCommand))]
    class RemoveFromIsolatedView : ItemsContextMenuCommandBase
    {
        /// <summary>
        /// Source of the items mode and the current container that drive availability, and the
        /// target of the removal.
        /// </summary>
        private readonly ICurrentStateService mCurrentStateService;

        public override string ID
        {
            get { return "RemoveFromIsolatedView"; }
        }

        public override double OrderingPriority
        {
            get { return ItemsContextMenuCommandsOrdering.RemoveFromIsolatedView; }
        }

        public override ItemsContextMenuCommandType CommandType
        {
            get { return ItemsContextMenuCommandType.LocateAsset; }
        }

        [ImportingConstructor]
        public RemoveFromIsolatedView(ICurrentStateService stateService)
        {
            mCurrentStateService = stateService;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            var availability = IsAvailableFor(ctx.SelectedItems) ? CommandAvailability.Enabled : CommandAvailability.NotAvailable;

            return new CommandStatus("Remove from View", availability);
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // A deferred LINQ sequence; it is enumerated only when the service reads it.
            var paths = ctx.SelectedItems.Select(r => r.Result.FilePath);
            mCurrentStateService.RemoveItemPathsFromIsolatedView(paths);
        }

        private bool IsAvailableFor(System.Collections.Generic.IEnumerable<ItemSupplyResult> itemResults)
        {
            // Example: a container of 3 with 2 selected is enabled; with all 3 selected, or with a
            // container of 1, the command is not available.
            return this.mCurrentStateService.ItemsMode == ItemsSupplyMode.IsolatedView 
                   && this.mCurrentStateService.CurrentItemsContainer.Count > 1 
                   && this.mCurrentStateService.CurrentItemsContainer.Count != itemResults.Count();
        }
    }
}
