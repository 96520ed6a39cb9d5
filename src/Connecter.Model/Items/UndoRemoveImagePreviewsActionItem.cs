/*
 * Turns remove-image-previews results into undo entries, each pairing an item's ID with the data
 * of its removed previews.
 */
namespace Connecter.Model.Items
{
    using System.Collections.Generic;
    using System.Linq;

    internal class UndoRemoveImagePreviewsActionItem
    {
        public readonly long ItemID;
        public readonly IEnumerable<RemovedImagePreviewData> PreviewsData;

        /// <summary>
        /// Faulted results are dropped because they carry no Item, so two failed results out of
        /// five give three entries. The query is deferred and runs again on each enumeration.
        /// </summary>
        public static IEnumerable<UndoRemoveImagePreviewsActionItem> FromResults(IEnumerable<RemoveImagePreviewsAppServiceResult> results)
        {
            return results
                .Where(r => !r.IsFaulted)
                .Select(r => new UndoRemoveImagePreviewsActionItem(r.Item.ID, r.PreviewsData))
                ;
        }

        public UndoRemoveImagePreviewsActionItem(long itemID, IEnumerable<RemovedImagePreviewData> previewsData)
        {
            this.ItemID = itemID;
            this.PreviewsData = previewsData;
        }

        public override string ToString()
        {
            return string.Format("ItemID: {0} PreviewsData: {1}", this.ItemID, this.PreviewsData);
        }
    }
}
