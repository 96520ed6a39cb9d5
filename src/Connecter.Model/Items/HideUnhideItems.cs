/*
 * Toggles the hidden state of the selected items from the context menu. GetStatus and Execute
 * apply the same rule: if any selected item is visible the action hides, and it unhides only when
 * every selected item is hidden. HideItems and UnhideItems pass the affected items to
 * IItemsManager and log, without showing anything to the user, both a failure of the whole call
 * and each item that failed.
 */
using System.Linq;
using System.ComponentModel.Composition;
using sybelio.Diagnostics;

namespace Connecter.Model.Items
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsContextMenuVisualCommand))]
    class HideUnhideItems : ItemsContextMenuVisualCommandBase
    {
        private const string HideTooltip = "Hide";
        private const string UnhideTooltip = "Unhide";

        private readonly IItemsManager mItemsManager;

        public override string IconResourceName
        {
            get { return "HiddenAssetIconGeometry"; }
        }

        public override double OrderingPriority
        {
            get { return ItemsContextMenuCommandsOrdering.HideUnhideItems; }
        }

        [ImportingConstructor]
        public HideUnhideItems(IItemsManager itemsManager)
        {
            mItemsManager = itemsManager;
        }

        public override ItemsContextMenuVisualCommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // When every selected item is hidden, which includes an empty selection, the command
            // is Active and offers Unhide; one visible item makes it Inactive with the Hide
            // tooltip.
            return !ctx.SelectedItems.Any(r => !r.Result.IsHidden)
                ? ItemsContextMenuVisualCommandStatus.Active(UnhideTooltip)
                : ItemsContextMenuVisualCommandStatus.Inactive(HideTooltip);
        }

        public override void Execute(ItemsContextMenuCommandContext ctx)
        {
            var items = ctx.SelectedItems.Select(r => r.Result).ToArray();
            var itemsVisible = items.Any(i => !i.IsHidden);

            // A mixed selection hides only its visible items and leaves the hidden ones alone; for
            // example, two hidden and one visible hides just the one.
            if (itemsVisible)
            {
                var itemsToHide = items.Where(i => !i.IsHidden).ToArray();
                if (itemsToHide.Any())
                    HideItems(itemsToHide);
            }
            else
            {
                var itemsToUnhide = items.Where(i => i.IsHidden).ToArray();
                if (itemsToUnhide.Any())
                    UnhideItems(itemsToUnhide);
            }
        }

        private void HideItems(System.Collections.Generic.IEnumerable<BusinessObjects.IBaseItem> items)
        {
            // OnError logs a failure of the whole call, while WhenDone walks the per-item results
            // and logs each failed one with its file path.
            mItemsManager.HideItemsAsync(items).
                ContinueOnDefaultContext()
                .OnError(x => Log.Error(x, "exception while trying to hide item"))
                .WhenDone(results =>
                {
                    foreach (var r in results.Where(r => r.HasFailed))
                    {
                        Log.Error(r.Exception, "exception while trying to hide item {0}", r.Item.FilePath);
                    }
                });
        }

        private void UnhideItems(System.Collections.Generic.IEnumerable<BusinessObjects.IBaseItem> items)
        {
            // Reports errors the same way HideItems does: per-item failures are only logged.
            mItemsManager.UnhideItemsAsync(items)
                .ContinueOnDefaultContext()
                .OnError(x => Log.Error(x, "exception while trying to unhide item"))
                .WhenDone(results =>
                {
                    foreach (var r in results.Where(r => r.HasFailed))
                    {
                        Log.Error(r.Exception, "exception while trying to unhide item {0}", r.Item.FilePath);
                    }
                });
        }
    }
}
