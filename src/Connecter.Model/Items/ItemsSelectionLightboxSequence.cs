/*
 * Steps a lightbox through a fixed list of items, wrapping around at either end, and can limit
 * each step to items of the same type as the current one. The four public moves each pass an
 * index-stepping function and a predicate to one shared core. The core walks the list under an
 * async lock, tries once to load previews for a matching item that has none, and selects the first
 * match that has at least one image preview. The selected item is the state that CurrentItem and
 * CurrentObject both read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Connecter.Model.BusinessObjects;
using Connecter.Threading;

namespace Connecter.Model.Items
{
    class ItemsSelectionLightboxSequence : ILightboxSequence
    {
        private readonly IItemTypeSystem mItemsTypeSystem;
        private readonly IItemPreviewsManager mItemPreviewsManager;
        /// <summary>
        /// The list is stored by reference, not copied. Its order defines what counts as next and
        /// previous.
        /// </summary>
        private readonly List<IBaseItem> mItems;
        /// <summary>
        /// Moves can await preview loading, so this lock makes each move finish before the next one
        /// starts.
        /// </summary>
        private readonly AsyncLock mLock = new AsyncLock();

        private IBaseItem mCurrentItem;

        public ItemsSelectionLightboxSequence(List<IBaseItem> items, IItemTypeSystem typeSystem, IItemPreviewsManager itemPreviewsManager)
        {
            mItems = items;
            mItemsTypeSystem = typeSystem;
            mItemPreviewsManager = itemPreviewsManager;

            // The list must be non-empty, because First throws InvalidOperationException on an
            // empty sequence.
            mCurrentItem = items.First();
        }

        public IBaseItem CurrentItem
        {
            get
            {
                return mCurrentItem;
            }
            private set
            {
                mCurrentItem = value;
            }
        }

        /// <summary>
        /// Starts false and becomes true on the first successful move. Nothing here sets it back to
        /// false.
        /// </summary>
        public bool HasChangedSelection { get; private set; }

        public IContainsPreviews CurrentObject
        {
            get
            {
                return mCurrentItem;
            }
        }

        public Task<bool> MoveToPreviousObjectAsync()
        {
            return MoveToObjectAsyncCore(index =>
            {
                // Count is added before the modulo because C#'s % keeps the sign of the dividend.
                // With 5 items, index 0 gives (0+5-1)%5 = 4, the last item.
                return (index + mItems.Count - 1) % mItems.Count;
            }, targetItem =>
            {
                // Any item qualifies here, but the core still skips items without image previews.
                return true;
            });
        }

        public Task<bool> MoveToNextObjectAsync()
        {
            return MoveToObjectAsyncCore(index =>
            {
                return (index + 1) % mItems.Count;
            }, targetItem =>
            {
                return true;
            });
        }

        public Task<bool> MoveToPreviousObjectOfTheSameTypeAsync()
        {
            // The type is read once, before the walk, so every candidate is compared with the item
            // that was current when the call began.
            var currentItemTypeID = this.mItemsTypeSystem.GetItemTypeID(CurrentItem);
            return MoveToObjectAsyncCore(index =>
            {
                return (index + mItems.Count - 1) % mItems.Count;
            }, nextItem =>
            {
                return currentItemTypeID == this.mItemsTypeSystem.GetItemTypeID(nextItem);
            });
        }

        public Task<bool> MoveToNextObjectOfTheSameTypeAsync()
        {
            var currentItemTypeID = this.mItemsTypeSystem.GetItemTypeID(CurrentItem);
            return MoveToObjectAsyncCore(index =>
            {
                return (index + 1) % mItems.Count;
            }, nextItem =>
            {
                return currentItemTypeID == this.mItemsTypeSystem.GetItemTypeID(nextItem);
            });
        }

        private async Task<bool> MoveToObjectAsyncCore(Func<int, int> getNextIndex, Func<IBaseItem, bool> predicate)
        {
            // With zero or one item there is nowhere else to go, so the move fails without taking
            // the lock.
            if (mItems.Count < 2)
            {
                return false;
            }
            using (await mLock.AcquireLockAsync())
            {
                // This is the current item's index, and the walk stops once it comes back to it.
                var startingItemCount = mItems.IndexOf(CurrentItem);

                var nextItemIndex = startingItemCount;
                // Because this is a do-while, the first step happens before the stop test. The
                // starting item is visited last, after every other index, so it can be reselected
                // if nothing else qualifies.
                do
                {
                    nextItemIndex = getNextIndex(nextItemIndex);
                    var nextItem = mItems[nextItemIndex];
                    var nextItemTypeId = this.mItemsTypeSystem.GetItemTypeID(nextItem);
                    if (predicate(nextItem))
                    {
                        if (nextItem.PreviewsState == ItemPreviewsState.None)
                        {
                            // Maybe the next image wasn't preloaded for some reason,
                            // so give it one more go.

                            try
                            {
                                await this.mItemPreviewsManager.LoadItemPreviewsAsync(nextItem, CancellationToken.None);
                            }
                            catch (Exception ex)
                            {
                                sybelio.Diagnostics.Log.Error(ex, "error while trying to load previews for {0}", nextItem);
                                // In a do-while, continue jumps to the while test, so a failed
                                // load skips this item and the walk goes on.
                                continue;
                            }
                        }
                        // Only items with at least one image preview can be selected, whether the
                        // previews came from preloading or from the retry above.
                        if (nextItem.ImagePreviewsCount > 0)
                        {
                            CurrentItem = nextItem;
                            HasChangedSelection = true;
                            return true;
                        }
                    }
                }
                while (nextItemIndex != startingItemCount);
                // The walk went full circle without finding a selectable item, so the selection is
                // left as it was.
                return false;
            }
        }
    }
}
