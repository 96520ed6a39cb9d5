/*
 * A shared MEF context-menu command labelled "Locate Asset". It sends a LocateItemMessage carrying
 * the target item's file path through the message mediator. It is hidden when more than one item
 * is selected.
 */
using System.ComponentModel.Composition;
using Connecter.Messaging;
using Connecter.UI;

namespace Connecter.Model.Items
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsContextMenuCommand))]
    class SelectContainingRepository : ItemsContextMenuCommandBase
    {
        /// <summary>
        /// Mediator that carries the locate request to whichever component handles it.
        /// </summary>
        readonly IMessageMediator mMessageMediator;

        public override string ID
        {
            get { return "SelectContainingRepository"; }
        }

        public override double OrderingPriority
        {
            get { return ItemsContextMenuCommandsOrdering.LocateFolder; }
        }

        public override ItemsContextMenuCommandType CommandType
        {
            get { return ItemsContextMenuCommandType.LocateAsset; }
        }

        [ImportingConstructor]
        public SelectContainingRepository(IMessageMediator messageMediator)
        {
            mMessageMediator = messageMediator;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // Zero or one selected item leaves the command enabled; only multi-selection hides it.
            if (ctx.SelectedItems.Count > 1)
            {
                return CommandStatus.NotAvailable;
            }
            return CommandStatus.Enabled("Locate Asset");
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // The path comes from ctx.Target, not from the selection, so the target item is what
            // gets located.
            var path = ctx.Target.Item.FilePath;
            mMessageMediator.SendMessage(new LocateItemMessage(path));
        }
    }
}
