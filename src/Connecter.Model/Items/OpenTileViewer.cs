/*
 * Opens the tile viewer for the right-clicked item. It is offered only while the viewer is closed,
 * at most one item is selected, and the viewer service can show that item from an existing file.
 */
namespace Connecter.Model.Items
{
    using Connecter.Model.BusinessObjects;
    using System.ComponentModel.Composition;
    using Connecter.Components.TileViewer;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsContextMenuCommand))]
    internal class OpenTileViewer : ItemsContextMenuCommandBase
    {
        private readonly ITileViewerPresenterService mTileViewerPresenterService;

        public override string ID => "OpenTileViewer";

        public override double OrderingPriority => ItemsContextMenuCommandsOrdering.OpenTileViewer;

        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.TileImage;

        [ImportingConstructor]
        public OpenTileViewer(ITileViewerPresenterService tileViewerPresenterService)
            : base(CommandShortcuts.OpenTileViewer)
        {
            this.mTileViewerPresenterService = tileViewerPresenterService;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // An open viewer or a multi-item selection hides the command before the target item is
            // examined.
            if(this.mTileViewerPresenterService.IsToolOpened || ctx.SelectedItems.Count > 1)
            {
                return CommandStatus.NotAvailable;
            }

            var item = ctx.Target.Item;
            var availability = CommandAvailability.Enabled;
            // Both checks must pass. An item the service cannot show, or one it can show but whose
            // file is missing, ends up NotAvailable.
            if(this.CanOpenItem(item))
            {
                if (item.IsFileMissingInFS)
                {
                    availability = CommandAvailability.NotAvailable;
                }
            }
            else
            {
                availability = CommandAvailability.NotAvailable;
            }

            return new CommandStatus("Tile Image", availability);
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // Show receives only the target item, never the selection.
            this.mTileViewerPresenterService.Show(ctx.Target.Item);
        }

        private bool CanOpenItem(IBaseItem item) => this.mTileViewerPresenterService.CanShow(item);
    }
}
