/*
 * Tracks gallery items added to or removed from a selection during a deferred change. It fires the
 * add or remove callback as each change arrives, then passes both groups to the commit callback
 * once, when Finish or Dispose runs. Added items sit in a hash set, which filters duplicates, and
 * in a list, which keeps their order so the last entry is the latest addition. Adding an item
 * cancels its pending removal, and removing it cancels its pending add, so an item is in at most
 * one group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.Model;

namespace Connecter.ViewModels.Gallery
{
	internal class GalleryViewModelDefferedSelection: IGalleryViewModelDefferedSelection, IDisposable
	{
		#region Fields

		private bool mIsDisposed;
		private readonly List<IGalleryItemViewModel> mAddedItemsList;
		private readonly HashSet<IGalleryItemViewModel> mAddedItems;
		private readonly HashSet<IGalleryItemViewModel> mRemovedItems;

		private readonly Action<GalleryViewModelDefferedSelection, IGalleryItemViewModel> mAddItemAction;
		private readonly Action<GalleryViewModelDefferedSelection, IGalleryItemViewModel> mRemoveItemAction;
		private readonly Action<DefferedSelectionData> mOnCommitAction;
		#endregion

		#region Properties
		public IReadOnlyList<IGalleryItemViewModel> AddedItems => mAddedItemsList;
		public IGalleryItemViewModel LastSelectedDuringDifferedSelection => mAddedItemsList.LastOrDefault();
		#endregion

		#region Constructors
		public GalleryViewModelDefferedSelection(Action<GalleryViewModelDefferedSelection, IGalleryItemViewModel> addItem,
												 Action<GalleryViewModelDefferedSelection, IGalleryItemViewModel> removeItem,
												 Action<DefferedSelectionData> onCommit)
		{
			mAddItemAction = addItem;
			mRemoveItemAction = removeItem;
			mOnCommitAction = onCommit;
			mAddedItemsList = new List<IGalleryItemViewModel>();
			mAddedItems = new HashSet<IGalleryItemViewModel>();
			mRemovedItems = new HashSet<IGalleryItemViewModel>();
		}
		#endregion

		#region Methods
		public void AddItemToSelection(IGalleryItemViewModel vm)
		{
			if (mAddedItems.Add(vm))
			{
				mAddedItemsList.Add(vm);
				// The callback fires only when the item was not already added; in both cases the
				// item is dropped from the removed set below.
				mAddItemAction(this, vm);
			}

			mRemovedItems.Remove(vm);
		}

		public void RemoveItemFromSelection(IGalleryItemViewModel vm)
		{
			if (mAddedItems.Remove(vm))
				mAddedItemsList.Remove(vm);

			// Example: adding A and then removing A leaves A only in the removed set and fires the
			// remove callback once; a second removal of A fires nothing.
			if (mRemovedItems.Add(vm))
				mRemoveItemAction(this, vm);
		}

		public void Finish()
		{
			Dispose();
		}
		#endregion

		#region IDisposable
		public void Dispose()
		{
			// The commit runs once; later calls to Dispose or Finish do nothing.
			if (mIsDisposed)
				return;

			mIsDisposed = true;
			// The data object wraps these same collections, which are cleared right after the
			// callback returns, so a handler must read or copy them during the call.
			mOnCommitAction(new DefferedSelectionData(mAddedItemsList, mRemovedItems));
			mAddedItems.Clear();
			mRemovedItems.Clear();
			mAddedItemsList.Clear();
		}
		#endregion
	}

	internal class DefferedSelectionData
	{
		#region Properties
		public IEnumerable<IGalleryItemViewModel> AddedItems { get; private set; }
		public IEnumerable<IGalleryItemViewModel> RemovedItems { get; private set; }
		#endregion

		#region Constructors
		public DefferedSelectionData(IEnumerable<IGalleryItemViewModel> addedItems, IEnumerable<IGalleryItemViewModel> removedItems)
		{
			AddedItems = addedItems;
			RemovedItems = removedItems;
		}
		#endregion
	}

}
