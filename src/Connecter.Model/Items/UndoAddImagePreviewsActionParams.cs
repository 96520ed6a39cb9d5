/*
 * Builds undo data for an add-image-previews operation: one entry per result, each holding the
 * item's ID and the file paths of its added custom previews.
 */
namespace Connecter.Model.Items
{
    using Connecter.IO;
    using Connecter.Model.BusinessObjects;
    using System.Collections.Generic;
    using System.Linq;

    internal class UndoAddImagePreviewsActionParams
    {
        /// <summary>
        /// Only previews that are ICustomImagePreview are kept, and they are sorted by Index; for
        /// example, custom previews with indexes 2, 0 and 1 give their paths in the order 0, 1, 2.
        /// The outer Select is deferred, so the entries are rebuilt each time UndoActionItems is
        /// enumerated.
        /// </summary>
        public static UndoAddImagePreviewsActionParams FromResults(IEnumerable<AddImagePreviewsAppServiceResult> results)
        {
            return new UndoAddImagePreviewsActionParams(
                results.Select(r => new UndoAddImagePreviewsActionItem(
                     r.AddImagePreviewsResult.Item.ID,
                     r.AddImagePreviewsResult.Previews.OfType<ICustomImagePreview>().OrderBy(p => p.Index).Select(p => p.FilePath).ToArray()
                     ))
            );
        }

        public IEnumerable<UndoAddImagePreviewsActionItem> UndoActionItems { get; private set; }

        public UndoAddImagePreviewsActionParams(IEnumerable<UndoAddImagePreviewsActionItem> undoActionItems)
        {
            this.UndoActionItems = undoActionItems;
        }
    }

    internal class UndoAddImagePreviewsActionItem
    {
        public long ItemID { get; private set; }
        public FilePath[] PreviewFilePaths { get; private set; }

        public UndoAddImagePreviewsActionItem(long itemID, FilePath[] previewFilePaths)
        {
            this.ItemID = itemID;
            this.PreviewFilePaths = previewFilePaths;
        }

        public override string ToString()
        {
            return string.Format("ItemID: {0} PreviewFilePaths: {1}", this.ItemID, this.PreviewFilePaths);
        }
    }
}
