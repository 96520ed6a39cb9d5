using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// Compares an item's current previews with the custom previews it should have (matched by
    /// Guid) and works out which are removed, which are new and which only moved. Moved previews
    /// take the new index at once, with undo data on the transaction; removals and additions are
    /// left to the item.
    /// </summary>
    public class ItemPreviewsSequenceManipulator
    {
        private readonly IReadOnlyList<IItemPreview> mCurrentPreviews;

        public ItemPreviewsSequenceManipulator(IEnumerable<IItemPreview> currentPreviews)
        {
            mCurrentPreviews = currentPreviews.ToArray();
        }

        public SynchronizeResult SynchronizeWith(ITransaction transaction, IEnumerable<CustomImagePreview> previews)
        {
            var target = previews.ToArray();
            var current = mCurrentPreviews.OfType<CustomImagePreview>().ToArray();

            var currentByGuid = current.ToDictionary(p => p.Guid);
            var targetGuids = new HashSet<System.Guid>(target.Select(p => p.Guid));

            var removed = current.Where(p => !targetGuids.Contains(p.Guid)).ToArray();
            var added = new List<CustomImagePreview>();
            var reordered = new List<CustomImagePreview>();

            foreach (var preview in target)
            {
                CustomImagePreview existing;
                if (!currentByGuid.TryGetValue(preview.Guid, out existing))
                {
                    added.Add(preview);
                }
                else if (existing.Index != preview.Index)
                {
                    existing.ChangeIndex(transaction, preview.Index);
                    reordered.Add(existing);
                }
            }

            return new SynchronizeResult(removed, added, reordered.OrderBy(p => p.Index).ToArray());
        }

        public class SynchronizeResult
        {
            public IEnumerable<CustomImagePreview> RemovedPreviews { get; private set; }
            public IEnumerable<CustomImagePreview> NewPreviews { get; private set; }
            /// <summary>
            /// The previews kept whose position changed, in their new order.
            /// </summary>
            public IEnumerable<IItemPreview> ReorderedPreviews { get; private set; }

            public SynchronizeResult(IEnumerable<CustomImagePreview> removedPreviews, IEnumerable<CustomImagePreview> newPreviews, IEnumerable<IItemPreview> reorderedPreviews)
            {
                RemovedPreviews = removedPreviews;
                NewPreviews = newPreviews;
                ReorderedPreviews = reorderedPreviews;
            }
        }
    }
}
