/*
 * Steps a lightbox backward or forward through the items an items view currently shows, optionally
 * keeping to items of the same type as the current one. Each of the four public move methods
 * passes MoveToObjectAsyncCore an index step that wraps around the list, together with a filter.
 * The core walks from the current item's position until it finds a matching item with at least one
 * image preview, first loading previews for items whose previews were never requested. The visible
 * items are read from the view once and cached, so later changes in the view are not seen by this
 * sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Connecter.Model.BusinessObjects;
using System.Threading.Tasks;
using sybelio.Diagnostics;

namespace Connecter.Model.Items
{
    class LightBoxItemsSequence : ILightboxSequence
    {
        private readonly UI.IItemsView mItemsView;
        private readonly IItemTypeSystem mItemsTypeSystem;
        private readonly IItemPreviewsManager mItemPreviewsManager;

        /// <summary>
        /// Serialises moves so that two navigation requests cannot advance CurrentItem at the same
        /// time.
        /// </summary>
        private readonly object mLock = new object();
        private List<IBaseItem> mVisibleItems;

        
        public IBaseItem CurrentItem { get; private set; }

        /// <summary>
        /// Filled from the view on first access only; every later move reuses this snapshot.
        /// </summary>
        private List<IBaseItem> VisibleItems
        {
            get
            {
                if (mVisibleItems == null)
                {
                    mVisibleItems = mItemsView.GetVisibleItems().ToList();
                }

                return mVisibleItems;
            }
        }

        /// <summary>
        /// Becomes true after the first successful move and is never reset here.
        /// </summary>
        public bool HasChangedSelection { get; private set; }

        public IContainsPreviews CurrentObject { get { return CurrentItem; } }
        

        public LightBoxItemsSequence(IBaseItem item, 
                                      UI.IItemsView itemsView,
                                      IItemTypeSystem typeSystem, 
                                      IItemPreviewsManager itemPreviewsManager)
        {
            CurrentItem = item;

            mItemsView = itemsView;
            mItemsTypeSystem = typeSystem;
            mItemPreviewsManager = itemPreviewsManager;
        }


        public Task<bool> MoveToPreviousObjectAsync()
        {
            // Adding Count keeps the operand non-negative, because C# % keeps the sign of the
            // dividend. With 5 items, index 0 gives (0+5-1)%5 = 4, wrapping to the last item.
            return MoveToObjectAsyncCore(index => (index + VisibleItems.Count - 1) % VisibleItems.Count, targetItem => true);
        }

        public Task<bool> MoveToNextObjectAsync()
        {
            // With 5 items, index 4 gives (4+1)%5 = 0, wrapping to the first item.
            return MoveToObjectAsyncCore(index => (index + 1)%VisibleItems.Count, targetItem => true);
        }


        public Task<bool> MoveToPreviousObjectOfTheSameTypeAsync()
        {
            // The type ID is captured once, so every candidate is compared against the starting
            // item's type.
            var currentItemTypeID = mItemsTypeSystem.GetItemTypeID(CurrentItem);

            return MoveToObjectAsyncCore(index => (index + VisibleItems.Count - 1) % VisibleItems.Count, nextItem => currentItemTypeID == mItemsTypeSystem.GetItemTypeID(nextItem));
        }

        public Task<bool> MoveToNextObjectOfTheSameTypeAsync()
        {
            var currentItemTypeID = mItemsTypeSystem.GetItemTypeID(CurrentItem);

            return MoveToObjectAsyncCore(index => (index + 1)%VisibleItems.Count, nextItem => currentItemTypeID == mItemsTypeSystem.GetItemTypeID(nextItem));
        }


        private async Task<bool> MoveToObjectAsyncCore(Func<int, int> getNextIndex, Func<IBaseItem, bool> predicate)
        {
            Monitor.Enter(mLock);
            try
            {
                // With fewer than two items there is nothing else to move to.
                if (VisibleItems.Count < 2)
                {
                    return false;
                }

                int currentPosition = VisibleItems.IndexOf(CurrentItem);

                var nextPosition = currentPosition;

                // The loop stops once it comes back round to the start position, so each other
                // item is tried at most once, and the current item itself is checked last.
                do
                {
                    nextPosition = getNextIndex(nextPosition);

                    var item = VisibleItems[nextPosition];

                    var itemType = mItemsTypeSystem.GetItemTypeID(item);

                    if (predicate(item))
                    {
                        #pragma warning disable 4014
                        // Previews are loaded only in the NotRequested state; in any other state
                        // the item is judged by its current ImagePreviewsCount.
                        if (item.PreviewsState == ItemPreviewsState.NotRequested)
                        {
                            try
                            {
                                await mItemPreviewsManager.LoadItemPreviewsAsync(item);
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex, "error while trying to load previews for {0}", item);
                                // In a do-while loop, continue jumps to the loop condition, so an
                                // item whose previews fail to load is skipped.
                                continue;
                            }
                        }

                        // Items that pass the filter but have no image previews are passed over.
                        if (item.ImagePreviewsCount > 0)
                        {
                            CurrentItem = item;
                            // The item is selected in the view so that the view's selection
                            // follows the lightbox.
                            mItemsView.SelectItem(CurrentItem);
                            HasChangedSelection = true;
                            return true;
                        }
                    }
                    
                } while (nextPosition != currentPosition);

                return false;
            }
            finally
            {
                Monitor.Exit(mLock);
            }
        }
    }
}
