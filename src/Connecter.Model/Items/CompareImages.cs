/*
 * Internal-only command that opens the image comparer for the right-clicked item together with the
 * current selection.
 */
namespace Connecter.Model.Items
{
    using Connecter.Model.BusinessObjects;
    using System.ComponentModel.Composition;
    using Connecter.Components.ImageComparer;

    internal class CompareImages : ItemsContextMenuCommandBase
    {
        private const string Title = "(DEV) Compare Images";

        private readonly IImageComparerPresenterService mImageComparerPresenterService;

        public override string ID => "CompareImages";

        public override double OrderingPriority => double.MaxValue;

        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.CompareImages;

        [ImportingConstructor]
        public CompareImages(IImageComparerPresenterService imageComparerPresenterService)
        {
            this.mImageComparerPresenterService = imageComparerPresenterService;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // Without internal features enabled, the command is never shown.
            if(!InternalFeaturesState.AreInternalFeaturesEnabled)
            {
                return CommandStatus.NotAvailable;
            }

            // Availability depends only on the target item, not on the selection. The comparer
            // service must accept the item and its file must exist on disk; failing either makes
            // the entry NotAvailable.
            IBaseItem item = ctx.Target.Item;
            CommandAvailability availability = CommandAvailability.Enabled;
            if(!this.mImageComparerPresenterService.CanCompareImage(item))
            {
                availability = CommandAvailability.NotAvailable;
            }
            else if(item.IsFileMissingInFS)
            {
                availability = CommandAvailability.NotAvailable;
            }

            return new CommandStatus(Title, availability);            
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // The target item and the whole, unfiltered selection are both passed to the comparer
            // service.
            this.mImageComparerPresenterService.CompareImages(ctx.Target.Item, ctx.SelectedItems);
        }
    }
}
