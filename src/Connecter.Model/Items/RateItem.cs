/*
 * Lets the user pick one rating in a dialog and applies it to every selected item, only in hosted
 * teamwork workspaces. Execute checks permission and awaits the rating dialog. It then starts one
 * RateItemNoTrowAsync task per item and waits for all of them. Each task turns its own exception
 * into false, so the results can be counted into an all-failed or some-failed message. Anything
 * else thrown in Execute is logged and reported as an unexpected error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Services;
using Connecter.UI;

namespace Connecter.Model.Items
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsContextMenuVisualCommand))]
    class RateItem : ItemsContextMenuVisualCommandBase
    {
        private const string AddRatingTooltip = "Add Rating";
        private const string EditRatingTooltip = "Edit Rating";

        private readonly IItemsManager mItemsManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly ISettingsManager mSettingsManager;
        private readonly IPermissionsManager mPermissionsManager;
        private readonly IItemsRatingSelectorDialog mItemsRatingDialog;

        public override string ID => "RateItem";

        public override double OrderingPriority
        {
            get { return ItemsContextMenuCommandsOrdering.RateItems; }
        }

        public override string IconResourceName
        {
            get { return "AssetRatingIconGeometry"; }
        }

        [ImportingConstructor]
        public RateItem(IItemsManager itemsManager, IMessageDialog messageDialog,
            ISettingsManager settingsManager, IPermissionsManager permissionsManager, IItemsRatingSelectorDialog itemsRatingDialog)
        {
            mItemsManager = itemsManager;
            mMessageDialog = messageDialog;
            mSettingsManager = settingsManager;
            mItemsRatingDialog = itemsRatingDialog;
            mPermissionsManager = permissionsManager;
        }

        public override ItemsContextMenuVisualCommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // Other workspace types hide the command entirely by returning NotAvailable, before
            // any item is inspected.
            if (mSettingsManager.ActiveWorkspace.WorkspaceType != WorkspaceType.HostedTeamwork) return ItemsContextMenuVisualCommandStatus.NotAvailable;

            // Active with the edit tooltip only when no selected item is unrated, which also holds
            // for an empty selection; one item with ItemRating.None makes it Inactive with the add
            // tooltip.
            if (!ctx.SelectedItems.Any(r => r.Result.ItemRating == BusinessObjects.ItemRating.None))
                return ItemsContextMenuVisualCommandStatus.Active(EditRatingTooltip);
            return ItemsContextMenuVisualCommandStatus.Inactive(AddRatingTooltip);
        }

        /// <summary>
        /// Because the method is async void, the outer catch logs and reports any exception instead
        /// of letting it leave the method.
        /// </summary>
        public override async void Execute(ItemsContextMenuCommandContext ctx)
        {
            try
            {
                if (!mPermissionsManager.HasPermissionsFor(ItemPermissions.RateItems))
                {
                    mMessageDialog.ShowError("You don't have permissions to perform this action", "OK");
                    return;
                }

                var ratingResult = await mItemsRatingDialog.SelectRatingAsync();

                // Closing the dialog without a choice ends the command with no writes.
                if (!ratingResult.HasSelectedRating)
                    return;

                var tasks = new List<Task<bool>>();
                foreach (var item in ctx.SelectedItems)
                {
                    var businessObject = item.Result;
                    var taks = RateItemNoTrowAsync(ratingResult.ItemRating.Value, businessObject);
                    tasks.Add(taks);
                }

                await Task.WhenAll(tasks);

                // After WhenAll every task has finished without faulting, so Result neither blocks
                // nor throws. For example, 3 items with 1 false gives "Rating some files failed",
                // 3 false gives "Rating files failed", and an empty selection shows nothing.
                if (tasks.Any(t => !t.Result))
                {
                    var failedTasks = tasks.Count(t => !t.Result);
                    if (failedTasks == tasks.Count)
                    {
                        mMessageDialog.ShowErrorAsync("Rating files failed");
                    }
                    else
                    {
                        mMessageDialog.ShowErrorAsync("Rating some files failed");
                    }
                }
            }
            catch(Exception ex)
            {
                sybelio.Diagnostics.Log.Error(ex, "Error while executing {0}", GetType().Name);
                mMessageDialog.ShowErrorAsync("Unexpected error occured");
            }
        }

        private Task<bool> RateItemNoTrowAsync(BusinessObjects.ItemRating rating, BusinessObjects.IBaseItem item)
        {
            // Task.Run with an async lambda returns the inner Task<bool>. Success yields true, and
            // any exception from RateItemAsync is logged and yields false instead of faulting the
            // task.
            return Task.Run(async () =>
            {
                try
                {
                    await mItemsManager.RateItemAsync(item, rating);
                    return true;
                }
                catch (Exception ex)
                {
                    sybelio.Diagnostics.Log.Error(ex, "Error while rating items");
                }

                return false;
            });
        }
    }
}
