/*
 * Toggles the starred flag on the items selected in the items context menu, as one shared,
 * MEF-exported visual command. GetStatus and Execute follow the same rule: if every selected item
 * is already starred, the command unstars them; otherwise it stars only the unstarred ones. The
 * items manager does the star and unstar calls asynchronously. A failure of the whole call and a
 * failure of any single item are both logged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Model.BusinessObjects;
using sybelio.Diagnostics;

namespace Connecter.Model.Items
{
    [Export(typeof(IItemsContextMenuVisualCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class StartUnstarItems : ItemsContextMenuVisualCommandBase
    {
        private const string StarTooltip = "Star";
        private const string UnstarTooltip = "Unstar";

        private readonly IItemsManager mItemsManager;

        public override string IconResourceName
        {
            get { return "StarIconGeometry"; }
        }

        public override double OrderingPriority
        {
            get { return ItemsContextMenuCommandsOrdering.StartUnstarItems; }
        }

        [ImportingConstructor]
        public StartUnstarItems(IItemsManager itemsManager)
        {
            mItemsManager = itemsManager;
        }

        public override ItemsContextMenuVisualCommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // The status is active with the unstar tooltip when no selected item is unstarred,
            // which also holds for an empty selection. Any unstarred item makes it inactive with
            // the star tooltip.
            if (!ctx.SelectedItems.Any(r => !r.Result.IsStarred))
            {
                return ItemsContextMenuVisualCommandStatus.Active(UnstarTooltip);
            }

            return ItemsContextMenuVisualCommandStatus.Inactive(StarTooltip);
        }

        public override void Execute(ItemsContextMenuCommandContext ctx)
        {
            IBaseItem[] items = ctx.SelectedItems.Select(r => r.Result).ToArray();

            // Example: three items with one unstarred stars just that one item. Three starred
            // items are all unstarred. An empty selection falls to the else branch and does
            // nothing.
            bool isStarActive = items.Any(i => !i.IsStarred);
            if (isStarActive)
            {
                IBaseItem[] itemsCanBeStarred = items.Where(i => !i.IsStarred).ToArray();

                if (itemsCanBeStarred.Any())
                {
                    StarItems(itemsCanBeStarred);
                    return;
                }
            }
            else
            {
                IBaseItem[] itemsCanBeUnstarred = items.Where(i => i.IsStarred).ToArray();

                if (itemsCanBeUnstarred.Any())
                {
                    UnstarItems(itemsCanBeUnstarred);
                }
            }
        }

        private void StarItems(IEnumerable<IBaseItem> items)
        {
            // OnError logs a failure of the whole request. WhenDone walks the per-item results and
            // logs each failed one with its file path, so partial failures are still recorded.
            mItemsManager.StarItemsAsync(items)
               .ContinueOnDefaultContext()
               .OnError(x => Log.Error(x, "exception while trying to star items"))
               .WhenDone(results =>
               {
                   foreach (ItemCommandResult result in results.Where(r => r.HasFailed))
                   {
                       Log.Error(result.Exception, @"exception while trying to star item {0}",
                           result.Item.FilePath);
                   }
               });
        }

        private void UnstarItems(IEnumerable<IBaseItem> items)
        {
            // Mirrors StarItems, with the same two levels of error logging for unstarring.
            mItemsManager.UnstarItemsAsync(items)
               .ContinueOnDefaultContext()
               .OnError(x => Log.Error(x, "exception while trying to unstar items"))
               .WhenDone(results =>
               {
                   foreach (ItemCommandResult result in results.Where(r => r.HasFailed))
                   {
                       Log.Error(result.Exception, @"exception while trying to unstar item {0}",
                           result.Item.FilePath);
                   }
               });
        }
    }
}
