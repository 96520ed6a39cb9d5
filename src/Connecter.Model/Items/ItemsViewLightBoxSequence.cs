/*
 * Keeps a lightbox's current item in step with a list of items and moves it forward or back
 * through that list, wrapping at both ends. Each move runs under an async lock and walks a lazily
 * built snapshot of the items, starting from the current item's position. It takes the first item
 * that passes an optional filter, selects it in the view and raises CurrentObjectChanged. The
 * first class also reacts when the view's visible items change: it steps off an item that is no
 * longer visible and discards the snapshot. The second class moves the same way over an
 * ISupportItemsSelection's items and does not track changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Components.Lightbox;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Threading;
using Connecter.UI;
using sybelio.Diagnostics;

namespace Connecter.Model.Items
{
    /// <summary>
    /// Subscribes to the view's VisibleItemsChanged in the constructor, so Dispose must be called
    /// to drop that handler.
    /// </summary>
    internal class ItemsViewLightBoxSequence : ILightboxSequence, INavigatableLightboxSequence, IDisposable
    {
        private readonly IItemsView mItemsView;
        private readonly IItemTypeSystem mItemsTypeSystem;
        /// <summary>
        /// Makes user moves and the visibility-change handler take turns, so the snapshot and
        /// CurrentItem are not read and replaced at the same time.
        /// </summary>
        private readonly AsyncLock mLock = new AsyncLock();

        private IBaseItem mCurrentItem;
        public IBaseItem CurrentItem
        {
            get
            {
                return mCurrentItem;
            }
            // Every assignment raises CurrentObjectChanged, even for the same value or null;
            // during moves the event fires while the lock is held.
            private set
            {
                mCurrentItem = value;
                RaiseCurrentObjectChanged();
            }
        }

        private List<IBaseItem> mVisibleItemsCache;
        /// <summary>
        /// Snapshot of the view's visible items, rebuilt on the next read after
        /// ResetVisibleItemsCache; the index arithmetic below relies on it not changing during one
        /// move.
        /// </summary>
        private List<IBaseItem> VisibleItemsCache
        {
            get
            {
                if (mVisibleItemsCache == null)
                {
                    mVisibleItemsCache = mItemsView.GetVisibleItems().ToList();
                }

                return mVisibleItemsCache;
            }
        }

        /// <summary>
        /// Becomes true on the first successful move and is never cleared here.
        /// </summary>
        public bool HasChangedSelection { get; private set; }

        public IContainsPreviews CurrentObject { get { return CurrentItem; } }

        public event EventHandler CurrentObjectChanged;

        public ItemsViewLightBoxSequence(IBaseItem item, IItemsView itemsView, IItemTypeSystem typeSystem)
        {
            // Assigned before the view is stored, so the event it raises has no subscribers yet.
            this.CurrentItem = item;
            this.mItemsView = itemsView;
            this.mItemsTypeSystem = typeSystem;

            this.mItemsView.VisibleItemsChanged += OnItemsViewVisibleItemsChangedEventHandler;
        }

        public Task<bool> MoveToPreviousObjectAsync()
        {
            return MoveToObjectAsync(index => GetPreviousObjectIndex(index));
        }

        public Task<bool> MoveToNextObjectAsync()
        {
            return MoveToObjectAsync(i => GetNextObjectIndex(i));
        }

        public Task<bool> MoveToPreviousObjectOfTheSameTypeAsync()
        {
            var currentItemTypeID = mItemsTypeSystem.GetItemTypeID(CurrentItem);
            // The type ID is read before the lock is taken; the filter then skips candidates whose
            // type differs from it.
            return MoveToObjectAsync(index =>
                    (index + VisibleItemsCache.Count - 1) % VisibleItemsCache.Count,
                    nextItem => currentItemTypeID == mItemsTypeSystem.GetItemTypeID(nextItem)
                    );
        }

        public Task<bool> MoveToNextObjectOfTheSameTypeAsync()
        {
            var currentItemTypeID = mItemsTypeSystem.GetItemTypeID(CurrentItem);
            return MoveToObjectAsync(index =>
                    (index + 1) % VisibleItemsCache.Count,
                    nextItem => currentItemTypeID == mItemsTypeSystem.GetItemTypeID(nextItem)
                    );
        }

        /// <summary>
        /// Wraps backwards: with 5 items, index 0 gives (0 + 5 - 1) % 5 = 4; adding Count first
        /// keeps the dividend non-negative.
        /// </summary>
        private int GetPreviousObjectIndex(int index)
        {
            return (index + VisibleItemsCache.Count - 1) % VisibleItemsCache.Count;
        }

        /// <summary>
        /// Wraps forwards: with 5 items, index 4 gives 5 % 5 = 0.
        /// </summary>
        private int GetNextObjectIndex(int index)
        {
            return (index + 1) % VisibleItemsCache.Count;
        }

        /// <summary>
        /// A null predicate accepts any candidate, so the move takes the immediate neighbour.
        /// </summary>
        private async Task<bool> MoveToObjectAsync(Func<int, int> getNextIndex, Func<IBaseItem, bool> predicate = null)
        {
            using (await mLock.AcquireLockAsync())
            {
                return MoveToObjectNontLocking(getNextIndex, predicate);
            }
        }

        /// <summary>
        /// The caller must already hold mLock.
        /// </summary>
        private bool MoveToObjectNontLocking(Func<int, int> getNextIndex, Func<IBaseItem, bool> predicate = null)
        {
            // With zero or one item there is nowhere to go, so nothing is selected and false is
            // returned.
            if (VisibleItemsCache.Count < 2)
            {
                return false;
            }

            // If CurrentItem is not in the snapshot, IndexOf gives -1; i can then never return to
            // -1, and the steps counter alone ends the loop after Count candidates.
            var index = VisibleItemsCache.IndexOf(CurrentItem);
            var i = index;
            var steps = 0;
            // Visits at most Count candidates, and from a found index the last one is the current
            // item itself. Example: 3 items at index 0 are visited as 1, 2, then 0. A same-type
            // move with no other match therefore reselects the current item and still returns
            // true.
            do
            {
                i = getNextIndex(i);

                var item = VisibleItemsCache[i];
                var hit = predicate == null || predicate(item);

                if (hit)
                {
                    // The field is set and the event raised before the view is told to select the
                    // item.
                    CurrentItem = item;
                    mItemsView.SelectItem(CurrentItem);
                    HasChangedSelection = true;
                    return true;
                }
            } while (i != index && ++steps < VisibleItemsCache.Count);

            return false;
        }

        private void ResetVisibleItemsCache()
        {
            mVisibleItemsCache = null;
        }

        private void RaiseCurrentObjectChanged()
        {
            var handler = CurrentObjectChanged;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private async void OnItemsViewVisibleItemsChangedEventHandler(object sender, EventArgs e)
        {
            // Takes the same lock as the moves, so it waits for any move already in progress.
            using (await mLock.AcquireLockAsync())
            {
                if (!mItemsView.HasVisibleItems)
                {
                    // With no visible items left, the current item is cleared and
                    // CurrentObjectChanged fires with a null object.
                    CurrentItem = null;
                } else if ((CurrentItem != null) && !mItemsView.IsItemVisible(CurrentItem))
                {
                    // The snapshot still holds the order from before the change, so the current
                    // item's old index is found and its old neighbour chosen; the previous item is
                    // tried only if the next one gives nothing.
                    var selectionChanged = MoveToObjectNontLocking(index => GetNextObjectIndex(index));
                    if (!selectionChanged)
                    {
                        MoveToObjectNontLocking(index => GetPreviousObjectIndex(index));
                    }
                }

                // Reset comes last so the step above used the old order; the next read rebuilds
                // from the view.
                ResetVisibleItemsCache();
            }
        }

        public void Dispose()
        {
            this.mItemsView.VisibleItemsChanged -= OnItemsViewVisibleItemsChangedEventHandler;
        }
    }

    /// <summary>
    /// Navigates the same way as ItemsViewLightBoxSequence, but over every item of an
    /// ISupportItemsSelection and without subscribing to any change event.
    /// </summary>
    internal class ISupportItemsSelectionLightBoxSequence : ILightboxSequence, INavigatableLightboxSequence, IDisposable
    {
        private readonly ISupportItemsSelection mItemsView;
        private readonly IItemTypeSystem mItemsTypeSystem;
        private readonly AsyncLock mLock = new AsyncLock();

        private IBaseItem mCurrentItem;
        public IBaseItem CurrentItem
        {
            get
            {
                return mCurrentItem;
            }
            private set
            {
                mCurrentItem = value;
                RaiseCurrentObjectChanged();
            }
        }

        private List<IBaseItem> mVisibleItemsCache;
        private List<IBaseItem> VisibleItemsCache
        {
            get
            {
                if (mVisibleItemsCache == null)
                {
                    // Filled from GetItems on first read and kept from then on, so later moves
                    // walk that same snapshot.
                    mVisibleItemsCache = mItemsView.GetItems().ToList();
                }

                return mVisibleItemsCache;
            }
        }

        public bool HasChangedSelection { get; private set; }

        public IContainsPreviews CurrentObject { get { return CurrentItem; } }

        public event EventHandler CurrentObjectChanged;

        public ISupportItemsSelectionLightBoxSequence(IBaseItem item, ISupportItemsSelection itemsView, IItemTypeSystem typeSystem)
        {
            this.CurrentItem = item;
            this.mItemsView = itemsView;
            this.mItemsTypeSystem = typeSystem;
        }

        public Task<bool> MoveToPreviousObjectAsync()
        {
            return MoveToObjectAsync(index => GetPreviousObjectIndex(index));
        }

        public Task<bool> MoveToNextObjectAsync()
        {
            return MoveToObjectAsync(i => GetNextObjectIndex(i));
        }

        public Task<bool> MoveToPreviousObjectOfTheSameTypeAsync()
        {
            var currentItemTypeID = mItemsTypeSystem.GetItemTypeID(CurrentItem);
            return MoveToObjectAsync(index =>
                    (index + VisibleItemsCache.Count - 1) % VisibleItemsCache.Count,
                    nextItem => currentItemTypeID == mItemsTypeSystem.GetItemTypeID(nextItem)
                    );
        }

        public Task<bool> MoveToNextObjectOfTheSameTypeAsync()
        {
            var currentItemTypeID = mItemsTypeSystem.GetItemTypeID(CurrentItem);
            return MoveToObjectAsync(index =>
                    (index + 1) % VisibleItemsCache.Count,
                    nextItem => currentItemTypeID == mItemsTypeSystem.GetItemTypeID(nextItem)
                    );
        }

        private int GetPreviousObjectIndex(int index)
        {
            return (index + VisibleItemsCache.Count - 1) % VisibleItemsCache.Count;
        }

        private int GetNextObjectIndex(int index)
        {
            return (index + 1) % VisibleItemsCache.Count;
        }

        private async Task<bool> MoveToObjectAsync(Func<int, int> getNextIndex, Func<IBaseItem, bool> predicate = null)
        {
            using (await mLock.AcquireLockAsync())
            {
                return MoveToObjectNontLocking(getNextIndex, predicate);
            }
        }

        private bool MoveToObjectNontLocking(Func<int, int> getNextIndex, Func<IBaseItem, bool> predicate = null)
        {
            // Same rule as the first class: fewer than two items means no move and false.
            if (VisibleItemsCache.Count < 2)
            {
                return false;
            }

            var index = VisibleItemsCache.IndexOf(CurrentItem);
            var i = index;
            var steps = 0;
            do
            {
                i = getNextIndex(i);

                var item = VisibleItemsCache[i];
                var hit = predicate == null || predicate(item);

                if (hit)
                {
                    CurrentItem = item;
                    mItemsView.SelectItem(CurrentItem);
                    HasChangedSelection = true;
                    return true;
                }
            } while (i != index && ++steps < VisibleItemsCache.Count);

            return false;
        }

        private void ResetVisibleItemsCache()
        {
            mVisibleItemsCache = null;
        }

        private void RaiseCurrentObjectChanged()
        {
            var handler = CurrentObjectChanged;

            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Nothing to release, since this class makes no event subscription.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
