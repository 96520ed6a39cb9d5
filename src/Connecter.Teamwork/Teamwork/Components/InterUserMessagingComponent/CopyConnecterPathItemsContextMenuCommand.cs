/*
 * Adds a shared context menu command that copies a Connecter path for the selected items to the
 * clipboard. OnExecute collects each selected item's Result into an IsolateViewMessage. It hands
 * that message, along with the popup that confirms the copy, to the shared
 * InterUserMessagingManager, and logs any failure so it does not reach the menu.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Components.InterUserMessaging;
using Connecter.Model;
using Connecter.Model.Items;
using sybelio.Diagnostics;

namespace Connecter.Teamwork.Components.InterUserMessagingComponent

{
    [Export(typeof(IItemsContextMenuCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class CopyConnecterPathItemsContextMenuCommand : ItemsContextMenuCommandBase
    {
        private readonly InterUserMessagingManager mInterUserMessagingManager;

        public override string ID
        {
            get { return "CopyConnecterPathItemsCommand"; }
        }

        public override double OrderingPriority
        {
            get { return ItemsContextMenuCommandsOrdering.CopyIxsavoPath; }
        }

        public override ItemsContextMenuCommandType CommandType
        {
            get { return ItemsContextMenuCommandType.WindowsOperations; }
        }

        [ImportingConstructor]
        public CopyConnecterPathItemsContextMenuCommand(InterUserMessagingManager interUserMessagingManager)
                : base(new[] { CommandShortcuts.CopyConnecterPath })
                {
                    mInterUserMessagingManager = interUserMessagingManager;
                }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // The command is always enabled with the same label, whatever ctx holds; unlike the
            // Ctrl+Shift+C path, no check for stacks is made here.
            return CommandStatus.Enabled("Copy Connecter Path");
        }

        protected override async void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            try
            {
                // Because the method is async void, no caller can observe its exceptions, so the
                // catch below is the only place copy errors are handled; ConfigureAwait(false)
                // lets the continuation run off the calling context.
                await
                    mInterUserMessagingManager.CopyMessageToClipboardAsync(
                        IsolateViewMessage.FromItems(ctx.SelectedItems.Select(i => i.Result).ToArray()),
                        InterUserMessagingNotifications.ConnecterPathCopiedToClipboard()).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while copying connecter path to clipboard");
            }
        }
    }
}
