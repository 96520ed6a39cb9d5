/*
 * Records the outcome of removing image previews from items and turns it into undo items. Each
 * RemoveImagePreviewsFromItemResult is either failed, holding only an exception, or successful,
 * holding the item, its previews and the per-preview removal data. FromResults keeps only the
 * successful ones and pairs each item's ID with that removal data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.ItemPreviews
{
    class UndoRemoveImagePreviewsActionItem
    {
        public readonly long ItemID;
        public readonly IEnumerable<RemovedImagePreviewData> PreviewsData;

        /// <summary>
        /// Faulted results are skipped because their Item is null; the query is deferred, so the
        /// filtering runs again each time the returned sequence is enumerated.
        /// </summary>
        public static IEnumerable<UndoRemoveImagePreviewsActionItem> FromResults(IEnumerable<RemoveImagePreviewsFromItemResult> results)
        {
            return
                results.Where(r => !r.IsFaulted).Select(
                    r => new UndoRemoveImagePreviewsActionItem(r.Item.ID, r.PreviewsData));
        }

        public UndoRemoveImagePreviewsActionItem(long itemID, IEnumerable<RemovedImagePreviewData> previewsData)
        {
            ItemID = itemID;
            PreviewsData = previewsData;
        }

        public override string ToString()
        {
            return string.Format("ItemID: {0} PreviewsData: {1}", ItemID, PreviewsData);
        }
    }

    class RemoveImagePreviewsFromItemResult
    {
        public readonly IBaseItem Item;
        public readonly Exception Exception;
        public readonly IEnumerable<IImagePreview> Previews;

        public readonly IEnumerable<RemovedImagePreviewData> PreviewsData;


        /// <summary>
        /// Expects a non-null exception: with null, IsFaulted is false and the result passes as
        /// successful with a null Item.
        /// </summary>
        public static RemoveImagePreviewsFromItemResult Failed(Exception ex)
        {
            return new RemoveImagePreviewsFromItemResult(ex);
        }

        public static RemoveImagePreviewsFromItemResult Successful(IBaseItem item, IEnumerable<IImagePreview> previews, IEnumerable<RemovedImagePreviewData> previewsData)
        {
            return new RemoveImagePreviewsFromItemResult(item, previews, previewsData);
        }

        /// <summary>
        /// Uses empty sequences instead of null so callers can enumerate Previews and PreviewsData
        /// without null checks.
        /// </summary>
        public static RemoveImagePreviewsFromItemResult SuccessfulWithoutPreviews(IBaseItem item)
        {
            return new RemoveImagePreviewsFromItemResult(item, Enumerable.Empty<IImagePreview>(),
                Enumerable.Empty<RemovedImagePreviewData>());
        }

        /// <summary>
        /// A result counts as faulted solely by having an Exception.
        /// </summary>
        public bool IsFaulted
        {
            get { return Exception != null; }
        }

        public bool IsSuccessful
        {
            get { return !IsFaulted; }
        }
    

        /// <summary>
        /// Item, Previews and PreviewsData stay null on this path.
        /// </summary>
        private RemoveImagePreviewsFromItemResult(Exception ex)
        {
            Exception = ex;
        }

        private RemoveImagePreviewsFromItemResult(IBaseItem item, IEnumerable<IImagePreview> previews,
            IEnumerable<RemovedImagePreviewData> previewsData)
        {
            Item = item;
            Previews = previews;
            PreviewsData = previewsData;
        }
    }
}
