using Connecter;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.BusinessObjects
{
	/// <summary>
	/// Holds previews in ascending Index order and renumbers their Index values so they run 0, 1,
	/// 2... with no gaps, reporting every preview whose Index moved.
	/// </summary>
	internal class PreviewEntitiesSequence
	{
		readonly List<PreviewEntity> mOrderedPreviews;

		public IEnumerable<PreviewEntity> Previews {
			get {
				return mOrderedPreviews;
			}
		}

		public PreviewEntitiesSequence (IEnumerable<PreviewEntity> previews)
		{
			// The constructor copies the input into a new list, so reordering it never changes the
			// caller's collection, only the Index values of the shared previews.
			mOrderedPreviews = previews.OrderBy (p => p.Index).ToList ();
		}

		/// <summary>
		/// With First the new previews come before all existing ones, so every existing preview
		/// shifts right by the number added. Otherwise they are appended.
		/// </summary>
		public IEnumerable<ItemPreviewPositionChange> AddPreviews (IEnumerable<PreviewEntity> addedPrvs, CustomPreviewInsertPosition position)
		{
			if ( position == CustomPreviewInsertPosition.First )
				mOrderedPreviews.InsertRange (0, addedPrvs);
			else
				mOrderedPreviews.AddRange (addedPrvs);

			return FixupIndices ();
		}

		/// <summary>
		/// Renumbers whatever is left after removal. Removed previews keep their old Index values.
		/// </summary>
		public IEnumerable<ItemPreviewPositionChange> RemovePreviews (IEnumerable<PreviewEntity> previews)
		{
			mOrderedPreviews.RemoveRange (previews);

			return FixupIndices ();
		}

		/// <summary>
		/// Moves a preview to newIndex, clamped to 0..Count, and returns the previews whose Index
		/// changed. Relies on preview.Index being its current list position.
		/// </summary>
		public IEnumerable<ItemPreviewPositionChange> ChangePreviewPosition (PreviewEntity preview, int newIndex)
		{
			// It's mathematically impossible to get some values for indices, so
			// here we just set some boundaries to workaround that.
			if ( newIndex < 0 )
				newIndex = 0;
			else if ( newIndex > mOrderedPreviews.Count )
				newIndex = mOrderedPreviews.Count;

			// The first task to perform should be swapping two items if
			// the target index is the next item or the previous item of
			// the item, and if the target index is exactly the same as
			// the index of the target item (this means that the next item
			// will come to its place), otherwise other items' positions
			// will remain unchanged and the positions of some items in the
			// middle will be changed.
			if ( preview.Index.IsNextTo (newIndex) && newIndex < mOrderedPreviews.Count ) {
				// Neighbour case: a swap is enough, and it changes only these two positions.
				var targetPreview = mOrderedPreviews[newIndex];

				// Swap the previews at the current position and at the new position.
				mOrderedPreviews[newIndex] = preview;
				mOrderedPreviews[preview.Index] = targetPreview;
			}
			else {
				// Move the target item to the newIndex-th position. It will be moved
				// to the left or to the right within the current collection. This way
				// the neighbors positions might be changed.
				mOrderedPreviews.RemoveAt (preview.Index);
				// After RemoveAt the list is one shorter, so a clamped Count target must shrink
				// with it to remain a valid Insert position.
				if ( newIndex > mOrderedPreviews.Count )
					newIndex = mOrderedPreviews.Count;
				mOrderedPreviews.Insert (newIndex, preview);
			}

			// Fix up th positions.
			return FixupIndices ();
		}

		/// <summary>
		/// Sets each preview's Index to its list position. A preview whose old Index was negative,
		/// such as -1 for one not yet placed, gets numbered but is not reported as a move. Example:
		/// indices -1, 0, 1 after inserting at the front become 0, 1, 2, reported as 0→1 and 1→2.
		/// </summary>
		public IEnumerable<ItemPreviewPositionChange> FixupIndices ()
		{
			var changedItemsPositions = new List<ItemPreviewPositionChange> ();

			// Verify the positions of all items, and fix up those that need to be fixed up.
			for ( int i = 0; i < mOrderedPreviews.Count; i++ ) {
				var preview = mOrderedPreviews[i];
				if ( preview.Index != i ) {
					if ( preview.Index >= 0 )
						changedItemsPositions.Add (new ItemPreviewPositionChange (preview, preview.Index));

					preview.Index = i;
				}
			}

			return changedItemsPositions;
		}
	}

	/// <summary>
	/// Records a preview together with the Index it had before renumbering. The new position is
	/// read from the preview itself.
	/// </summary>
	internal class ItemPreviewPositionChange
	{
		public PreviewEntity Preview { get; private set; }

		public int OldPosition { get; private set; }

		public ItemPreviewPositionChange (PreviewEntity preview, int oldPosition)
		{
			Preview  = preview;
			OldPosition = oldPosition;
		}
	}
}
