/*
 * Opens the multi-image viewer on several selected images. GetStatus requires enough showable
 * items in the selection and a showable target that exists on disk. OnExecute takes up to
 * MaxImagesCount showable items from the end of the selection and passes their file paths to the
 * viewer service.
 */
namespace Connecter.Model.Items
{
    using System.Collections.Generic;
    using Connecter.Model.BusinessObjects;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Connecter.Components.MultiImageViewer;
    using sybelio.Diagnostics;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsContextMenuCommand))]
    internal class ViewImagesSideBySide : ItemsContextMenuCommandBase
    {
        private readonly IMultiImageViewerPresenterService mMultiImageViewerPresenterService;

        public override string ID => "ViewImagesSideBySide";

        public override double OrderingPriority => ItemsContextMenuCommandsOrdering.ViewImagesSideBySide;

        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.CompareImages;

        [ImportingConstructor]
        public ViewImagesSideBySide(IMultiImageViewerPresenterService multiImageViewerPresenterService)
            : base(CommandShortcuts.CompareImages)
        {
            this.mMultiImageViewerPresenterService = multiImageViewerPresenterService;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            var item = ctx.Target.Item;
            var availability = CommandAvailability.Enabled;

            // The target item is checked only once the selection holds enough showable images.
            if (this.CanOpenImages(ctx.SelectedItems))
            {
                if (!this.mMultiImageViewerPresenterService.CanShow(item))
                {
                    availability = CommandAvailability.NotAvailable;
                }
                else if (item.IsFileMissingInFS)
                {
                    availability = CommandAvailability.NotAvailable;
                }
            }
            else
            {
                availability = CommandAvailability.NotAvailable;
            }

            return new CommandStatus("Compare Images", availability);
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            var supportedItems = this.GetItemsToOpen(ctx.SelectedItems);
            var result = this.mMultiImageViewerPresenterService.Show(supportedItems.Select(i => i.FilePath));
            if (!result.IsSuccessful)
            {
                // A failed Show is only logged, under a message that ties failure to too few
                // images.
                Log.Error("Trying to open Multi image viewer with less images than minimum image count");
            }
        }

        /// <summary>
        /// Counts showable items from the end of the selection and stops once the minimum is
        /// reached. For example, with MinImagesCount 2 and a selection a, b, c where only a and c
        /// are showable, the walk counts c, skips b and reaches 2 at a, returning true.
        /// </summary>
        private bool CanOpenImages(IEnumerable<ItemSupplyResult> selectedItems)
        {
            var supportedCount = 0;

            foreach (var item in selectedItems.Reverse())
            {
                var isSupportedItem = this.mMultiImageViewerPresenterService.CanShow(item.Result);

                if (isSupportedItem)
                {
                    supportedCount++;
                    if (supportedCount == this.mMultiImageViewerPresenterService.MinImagesCount)
                    {
                        break;
                    }
                }
            }

            return supportedCount >= this.mMultiImageViewerPresenterService.MinImagesCount;
        }

        /// <summary>
        /// Walks backwards so the last selected items win when there are more than MaxImagesCount,
        /// then reverses to restore selection order. For example, with a maximum of 3 and showable
        /// items a to e, it collects e, d, c and returns c, d, e.
        /// </summary>
        private IEnumerable<IBaseItem> GetItemsToOpen(IEnumerable<ItemSupplyResult> selectedItems)
        {
            var itemsToOpen = new List<IBaseItem>();

            foreach (var item in selectedItems.Reverse())
            {
                if (this.mMultiImageViewerPresenterService.CanShow(item.Result))
                {
                    itemsToOpen.Add(item.Result);
                }

                // The limit is checked after every item, but the count grows only for showable
                // ones.
                if (itemsToOpen.Count == this.mMultiImageViewerPresenterService.MaxImagesCount)
                {
                    break;
                }
            }

            itemsToOpen.Reverse();

            return itemsToOpen;
        }
    }
}
