/*
 * A shared MEF context-menu command that removes all custom image previews from the selected
 * items. GetStatus hides it unless at least one selected item has a custom preview. It picks a
 * singular or plural label from the selection size and preview count. OnExecute wraps every
 * selected item, whether it has previews or not, in a parameter object for the image-previews
 * service.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsContextMenuCommand))]
    class RemovePreviews : ItemsContextMenuCommandBase
    {
        /// <summary>
        /// Service that performs the removal asynchronously.
        /// </summary>
        private readonly IImagePreviewsApplicationService mImagePreviewsApplicationService;

        public override string ID
        {
            get { return "RemovePreviews"; }
        }

        public override double OrderingPriority
        {
            get { return ItemsContextMenuCommandsOrdering.RemoveCustomPreviews; }
        }

        public override ItemsContextMenuCommandType CommandType
        {
            get { return ItemsContextMenuCommandType.ManagePreviews; }
        }

        [ImportingConstructor]
        public RemovePreviews(IImagePreviewsApplicationService imagePreviewsApplicationService)
        {
            mImagePreviewsApplicationService = imagePreviewsApplicationService;
        }

        public override CommandStatus GetStatus (ItemsContextMenuCommandContext ctx)
        {
            // This check also covers an empty selection, so the First call below always has an
            // element.
            if (!ctx.SelectedItems.Any(s => s.Result.CustomPreviewsCount > 0))
            {
                return CommandStatus.NotAvailable;
            }

            // Any multi-item selection gets the plural label, even if each item has only one
            // preview.
            if (ctx.SelectedItems.Count() > 1)
            {
                return new CommandStatus("Remove Custom Previews", CommandAvailability.Enabled);    
            }
            // Singular only for exactly one item with exactly one custom preview; one item with 3
            // previews falls through to the plural label.
            if (ctx.SelectedItems.First().Result.CustomPreviewsCount == 1)
            {
                return new CommandStatus("Remove Custom Preview", CommandAvailability.Enabled);
            }

            return new CommandStatus("Remove Custom Previews", CommandAvailability.Enabled);
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            var param = new RemoveAllImagePreviewsFromItemsParams(ctx.SelectedItems.Select(r => r.Result).ToArray());
            // The returned task is not awaited.
            mImagePreviewsApplicationService.RemoveAllImagePreivewsFromItemsAsync(param);
        }
    }
}
