/*
 * Builds undo data for an add-image-previews action from its results: one undo item per result,
 * holding the item's ID and the file paths of its custom image previews in index order.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.ItemPreviews {
    class UndoAddImagePreviewsActionData {
        /// <summary>
        /// Non-custom previews are dropped and the rest sorted by Index, so custom previews with
        /// indices 2 and 0 give paths for index 0 then index 2; the outer Select stays deferred, so
        /// each enumeration of UndoActionItems re-reads results, while ToArray fixes each item's
        /// path list at that moment.
        /// </summary>
        public static UndoAddImagePreviewsActionData FromResults(IEnumerable<AddImagePreviewsAppServiceResult> results)
        {
            return new UndoAddImagePreviewsActionData(
                undoActionItems:results
                    .Select(r => new UndoAddImagePreviewsActionItem(
                        itemID:r.AddImagePreviewsResult.Item.ID,
                        previewFilePaths:r.AddImagePreviewsResult.Previews
                            .OfType<ICustomImagePreview>()
                            .OrderBy(p => p.Index)
                            .Select(p => p.FilePath)
                            .ToArray()
                    ))
            );
        }


        public IEnumerable<UndoAddImagePreviewsActionItem> UndoActionItems { get; private set; }


        public UndoAddImagePreviewsActionData(IEnumerable<UndoAddImagePreviewsActionItem> undoActionItems)
        {
            UndoActionItems = undoActionItems;
        }
    }
    class UndoAddImagePreviewsActionItem {
        public long ItemID { get; private set; }
        public FilePath[] PreviewFilePaths { get; private set; }


        public UndoAddImagePreviewsActionItem(long itemID, FilePath[] previewFilePaths)
        {
            ItemID = itemID;
            PreviewFilePaths = previewFilePaths;
        }

        public override string ToString()
        {
            return string.Format("ItemID: {0} PreviewFilePaths: {1}", ItemID, PreviewFilePaths);
        }
    }
}
