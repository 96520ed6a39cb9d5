/*
 * Context-menu command that opens version-control details for one item. It is offered only when
 * exactly one item is targeted and that item has versions. When run, it shows the version history
 * presenter if the user has any version-control permissions, and otherwise an
 * insufficient-permissions dialog.
 */
using System;
using Connecter.Model;
using Connecter.Services;
using Connecter.UI.Items;
using Model = Connecter.Model.BusinessObjects;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class VersionHistoryItemsContextMenuCommand : VCSItemsContextMenuCommandBase
    {
        private readonly IMessageDialog mMessageDialog;
        private readonly IVersionControlSystem mVersionControlSystem;
        private readonly IVersionHistoryPresenterService mVersionHistoryPresenterService;

        /// <summary>
        /// Menu placement value, just after the workflows command's 110.
        /// </summary>
        public override double OrderingPriority => 120;

        public VersionHistoryItemsContextMenuCommand(IMessageDialog messageDialog, IVersionControlSystem versionControlSystem, IVersionHistoryPresenterService versionHistoryPresenterService)
        {
            mMessageDialog = messageDialog;
            mVersionControlSystem = versionControlSystem;
            mVersionHistoryPresenterService = versionHistoryPresenterService;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            if (IsAvailable(ctx))
                return CommandStatus.Enabled("Version Control Details");

            return CommandStatus.NotAvailable;
        }

        private static bool IsAvailable(ItemsContextMenuCommandContext ctx)
        {
            // Multi-selections never enable this command. OnExecute reads ctx.Target.Item, which
            // only names the chosen item in the single-target case checked here.
            return ctx.TargetsSingleItem && ctx.Target.Item.HasVersions();
        }
        
        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // Any permission at all is enough here, a looser check than the workflows command's
            // HasPermissionsForWorkflowsOrComments.
            if (mVersionControlSystem.HasAnyPermissions())
            {
                mVersionHistoryPresenterService.Show(ctx.Target.Item);
            }
            else
            {
                mMessageDialog.ShowInsufficientPermissionsAync();
            }
        }
    }
}
