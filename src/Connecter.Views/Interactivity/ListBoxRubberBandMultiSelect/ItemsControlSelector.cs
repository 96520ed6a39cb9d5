/*
 * Turns a rubber-band rectangle in list box coordinates into add and remove calls on a deferred
 * gallery selection. StartSelection opens the deferred selection from the gallery view model.
 * UpdateSelection runs for each drag step, ScrollArea shifts the stored area during auto-scroll,
 * and FinishSelection ends the selection and clears all tracking, so the calls must come in that
 * order. A zero-size area is handled as a click, with Ctrl toggle, Shift range or single select. A
 * real drag adds every intersected item and drops those the band leaves; with Ctrl held, it
 * toggles items instead and reverts them once the band moves off. Items are visited in an order
 * chosen from the drag direction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Connecter.ViewModels;
using Connecter.Views;

namespace Connecter.Interactivity.ListBoxRubberBandMultiSelect
{
    internal sealed class ItemsControlSelector
    {
        /// <summary>
        /// Each value names the corner where the drag started, followed by the corner it moves
        /// toward.
        /// </summary>
        private enum DragDirection
        {
            TopLeftToBottomRight,
            TopRightToBottomLeft,
            BottomLeftToTopRight,
            BottomRightToTopLeft,
        }

        private readonly GalleryListBox mListBox;
        /// <summary>
        /// Can still be null at construction, so StartSelection reads it again. Its Rows and
        /// Columns drive the two grid-order enumerations.
        /// </summary>
        private Controls.BalancedWrapPanel mPanel;
        /// <summary>
        /// Set only between StartSelection and FinishSelection, and every update path calls through
        /// it, so UpdateSelection must not run outside that pair.
        /// </summary>
        private IGalleryViewModelDefferedSelection mSelection;
        /// <summary>
        /// Holds items a Ctrl toggle removed from the selection. Once the band no longer covers
        /// one, it is added back and dropped from this set.
        /// </summary>
        private readonly HashSet<IGalleryItemViewModel> mViewModelsToSelect;
        /// <summary>
        /// Holds items a Ctrl toggle added to the selection. Once the band no longer covers one, it
        /// is removed again.
        /// </summary>
        private readonly HashSet<IGalleryItemViewModel> mViewModelsToDeselect;
        /// <summary>
        /// Holds items added by a non-Ctrl drag. Any of them the band no longer touches are removed
        /// on the next step.
        /// </summary>
        private readonly HashSet<IGalleryItemViewModel> mSelectedViewModels;
        private Rect mPreviousArea;
        /// <summary>
        /// The Ctrl state from the previous drag step. It lets the next step spot Ctrl being
        /// pressed or released mid-drag.
        /// </summary>
        private bool mWasCtrlDown;

        public ItemsControlSelector(GalleryListBox listBox)
        {
            this.mListBox = listBox;
            this.mPanel = this.mListBox.ListBoxPanel;
            mViewModelsToSelect = new HashSet<IGalleryItemViewModel>();
            mViewModelsToDeselect = new HashSet<IGalleryItemViewModel>();
            mSelectedViewModels = new HashSet<IGalleryItemViewModel>();
        }
        public void StartSelection()
        {
            if (mPanel == null) mPanel = this.mListBox.ListBoxPanel;
            /*
             * If we dispose of the old selection in the FinishSelection method,
             * the event raised by gallery model initial call
             * does not process correctly because the gallery model did not know about the dispose.
             */
            if (mSelection != null)
            {
                mSelection.Dispose();
                mSelection = null;
            }
            // GetGalleryViewModel uses an as-cast, so the list box's DataContext must implement
            // IGalleryViewModel or this call dereferences null.
            mSelection = GetGalleryViewModel().StartDifferedSelection();
            mPreviousArea = new Rect(0, 0, 0, 0);
        }
        public void FinishSelection()
        {
            if (mSelection != null)
            {
                // Setting the field to null after Finish means the next StartSelection will not
                // also Dispose this selection.
                mSelection.Finish();
                mSelection = null;
            }
            mViewModelsToSelect.Clear();
            mViewModelsToDeselect.Clear();
            mSelectedViewModels.Clear();
        }
        public void ScrollArea(double x, double y)
        {
            // The intersection area will move exactly along with the scroll offset change (to get it in the right space).
            mPreviousArea.Offset(-x, -y);
        }
        public void UpdateSelection(Point dragStartPosition, Point dragEndPosition, Rect area)
        {
            // A click without movement reaches here as a rectangle such as (x, y, 0, 0), which
            // takes the click path.
            if (area.Width == 0 && area.Height == 0)
                UpdateSelection_ClickWithoutDrag(area);
            else
                UpdateSelection_ClickWithDrag(dragStartPosition, dragEndPosition, area);
            mPreviousArea = area;
        }
        private void UpdateSelection_ClickWithoutDrag(Rect area)
        {
            // With nothing selected, each intersected item is toggled while Ctrl is held, and the
            // loop keeps going. Otherwise, the first intersected item either becomes the end of a
            // range from index 0 (with Shift) or is selected alone, and the loop stops.
            if (mListBox.SelectedItems.Count == 0)
            {
                for (var i = 0; i < mListBox.Items.Count; i++)
                {
                    var container = mListBox.ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;
                    if (container != null)
                    {
                        var bounds = container.CalculateBounds(mListBox);
                        // Only select if we intersect the area.
                        if (!bounds.IntersectsWith(area))
                            continue;
                        // If holding down CTRL, and we touch with area, toggle the selection.
                        if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                        {
                            InvertIsSelected(mSelection, container);
                        }
                        else
                        {
                            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                            {
                                // Pivot from the start point, shift was pressed.
                                SelectItemsInRange(mSelection, 0, i);
                            }
                            else
                            {
                                SelectItemsInRange(mSelection, i, i);
                            }
                            break;
                        }
                    }
                }
            }
            else
            {
                // The first selected item is the pivot. Its own container is skipped, so clicking
                // it again changes nothing here.
                var currentSelectedItem = mListBox.SelectedItems[0];
                for (var i = 0; i < mListBox.Items.Count; i++)
                {
                    var container = mListBox.ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;
                    // container == null: group item, ignore it.
                    if (container != null && container.DataContext != currentSelectedItem)
                    {
                        var containerBounds = container.CalculateBounds(mListBox);
                        if (containerBounds.IntersectsWith(area))
                        {
                            // We look up the index each time, because the items source may have changed.
                            var pivotIndex = mListBox.Items.IndexOf(currentSelectedItem);
                            var otherTagged = i;
                            // Example: pivot at index 2 and a Shift-click on index 5 adds items 2
                            // through 5. A plain click on index 5 removes every selected item and
                            // then adds only item 5.
                            if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) && !Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                            {
                                // Plain click: only the clicked item stays selected.
                                foreach (var selectedItem in mListBox.SelectedItems.OfType<IGalleryItemViewModel>().ToArray())
                                    mSelection.RemoveItemFromSelection(selectedItem);
                                SelectItemsInRange(mSelection, otherTagged, otherTagged);
                            }
                            else
                                SelectItemsInRange(mSelection, pivotIndex, otherTagged);
                            break;
                        }
                    }
                }
            }
        }
        private void UpdateSelection_ClickWithDrag(Point dragStartPosition, Point dragEndPosition, Rect area)
        {
            bool isCtrlDown = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
            // Collects every item touched during this step. After the walk, it decides which
            // tracked items the band has left.
            var intersectedVMs = new HashSet<IGalleryItemViewModel>();
            var enumerationStrategy = GetEnumerationStrategy(dragStartPosition, dragEndPosition);
            enumerationStrategy(i =>
            {
                var container = mListBox.ItemContainerGenerator.ContainerFromIndex(i) as FrameworkElement;
                // ContainerFromIndex gives null for an index with no generated container. Such an
                // item counts as intersected when it is already selected, so the non-Ctrl cleanup
                // below leaves it selected.
                if (container == null)
                {
                    var vm = mListBox.Items[i] as IGalleryItemViewModel;
                    if (vm != null && vm.IsSelected)
                        intersectedVMs.Add(vm);
                }
                else
                {
                    if (container.CalculateBounds(mListBox).IntersectsWith(area))
                    {
                        // A direct cast, so a container whose DataContext is not an
                        // IGalleryItemViewModel throws here.
                        var itemVM = (IGalleryItemViewModel)container.DataContext;
                        intersectedVMs.Add(itemVM);
                        if (isCtrlDown)
                        {
                            // Toggle, but only if not added to the other collections.
                            if (!mViewModelsToSelect.Contains(itemVM) && !mViewModelsToDeselect.Contains(itemVM))
                                InvertIsSelected(mSelection, container);
                        }
                        else
                        {
                            mSelectedViewModels.Add(itemVM);
                            mSelection.AddItemToSelection(itemVM);
                        }
                    }
                }
                // Always returns true, so the walk never stops early and every item is visited.
                return true;
            });
            if (!isCtrlDown)
            { // removed from previousArea and CTRL is not down. 
                // Example: the band covered A and B, then shrinks to cover only A. B is missing
                // from intersectedVMs, so it is removed from the selection and from tracking.
                foreach (IGalleryItemViewModel vmToDeselect in mSelectedViewModels.ToArray())
                {
                    if (!intersectedVMs.Contains(vmToDeselect))
                    {
                        mSelection.RemoveItemFromSelection(vmToDeselect);
                        mSelectedViewModels.Remove(vmToDeselect);
                    }
                }
            }
            if (isCtrlDown)
            {
                // When Ctrl has just been pressed, items drag-selected so far are forgotten, so
                // they stay selected even after the band leaves them.
                if (!mWasCtrlDown)
                    mSelectedViewModels.Clear();

                // Example: X was selected, the band toggled it off, and X went into
                // mViewModelsToSelect. When the band moves away from X, it is added back and
                // leaves the set.
                foreach (IGalleryItemViewModel vmToSelect in mViewModelsToSelect.ToArray())
                {
                    if (!intersectedVMs.Contains(vmToSelect))
                    {
                        mSelection.AddItemToSelection(vmToSelect);
                        mViewModelsToSelect.Remove(vmToSelect);
                    }
                }
                foreach (IGalleryItemViewModel vmToDeselect in mViewModelsToDeselect.ToArray())
                {
                    if (!intersectedVMs.Contains(vmToDeselect))
                    {
                        mSelection.RemoveItemFromSelection(vmToDeselect);
                        mViewModelsToDeselect.Remove(vmToDeselect);
                    }
                }
            }
            else if (mWasCtrlDown)
            {
                // When Ctrl has just been released, pending reverts are dropped, so toggled items
                // keep their toggled state.
                mViewModelsToSelect.Clear();
                mViewModelsToDeselect.Clear();
            }
            mWasCtrlDown = isCtrlDown;
        }
        /// <summary>
        /// Equal coordinates count as left or top. Example: start (10, 50) and end (40, 20) give
        /// BottomLeftToTopRight.
        /// </summary>
        private DragDirection GetDragDirection(Point dragStartPosition, Point dragEndPosition)
        {
            if (dragStartPosition.X <= dragEndPosition.X)
            {
                if (dragStartPosition.Y <= dragEndPosition.Y)
                    return DragDirection.TopLeftToBottomRight;
                else
                    return DragDirection.BottomLeftToTopRight;
            }
            else
            {
                if (dragStartPosition.Y <= dragEndPosition.Y)
                    return DragDirection.TopRightToBottomLeft;
                else
                    return DragDirection.BottomRightToTopLeft;
            }
        }
        /// <summary>
        /// Returns one of the walkers as a delegate. Each walker passes indices to the callback and
        /// stops once the callback returns false.
        /// </summary>
        private Action<Func<int, bool>> GetEnumerationStrategy(Point dragStartPosition, Point dragEndPosition)
        {
            var dragDirection = GetDragDirection(dragStartPosition, dragEndPosition);
            switch (dragDirection)
            {
                case DragDirection.TopLeftToBottomRight:
                    return EnumerateFiles_TopLeftToBottomRight;
                case DragDirection.TopRightToBottomLeft:
                    return EnumerateFiles_TopRightToBottomLeft;
                case DragDirection.BottomLeftToTopRight:
                    return EnumerateFiles_BottomLeftToTopRight;
                default:
                    return EnumerateFiles_BottomRightToTopLeft;
            }
        }
        private void EnumerateFiles_TopLeftToBottomRight(Func<int, bool> fileEnumerated)
        {
            for (var i = 0; i < mListBox.Items.Count; i++)
            {
                if (!fileEnumerated(i))
                    return;
            }
        }
        private void EnumerateFiles_TopRightToBottomLeft(Func<int, bool> fileEnumerated)
        {
            if (!mListBox.HasItems) return;
            // Goes row by row with columns reversed, using index col + row * Columns. With 4
            // columns, row 1 col 3 is index 7. Indices past Items.Count in a partly filled last
            // row are skipped.
            for (var row = 0; row < mPanel.Rows; row++)
            {
                for (var col = mPanel.Columns - 1; col > -1; col--)
                {
                    var i = col + (row * mPanel.Columns);
                    if (i < mListBox.Items.Count)
                    {
                        if (!fileEnumerated(i))
                            return;
                    }
                }
            }
        }
        private void EnumerateFiles_BottomLeftToTopRight(Func<int, bool> fileEnumerated)
        {
            if (!mListBox.HasItems) return;
            // Rows run from the last to the first, and columns run left to right within each row,
            // using the same index formula.
            for (var row = mPanel.Rows - 1; row > -1; row--)
            {
                for (var col = 0; col < mPanel.Columns; col++)
                {
                    var i = col + (row * mPanel.Columns);
                    if (i < mListBox.Items.Count)
                    {
                        if (!fileEnumerated(i))
                            return;
                    }
                }
            }
        }
        private void EnumerateFiles_BottomRightToTopLeft(Func<int, bool> fileEnumerated)
        {
            // Plain reverse index order. The callback's result is not checked.
            for (var i = mListBox.Items.Count - 1; i > -1; i--)
            {
                fileEnumerated(i);
            }
        }
        /// <summary>
        /// The item's current IsSelected decides the direction, and the item is recorded in the set
        /// that can later undo the toggle.
        /// </summary>
        private void InvertIsSelected(IGalleryViewModelDefferedSelection selection, IGalleryItemViewModel vm)
        {
            if (vm.IsSelected)
            {
                mViewModelsToSelect.Add(vm);
                selection.RemoveItemFromSelection(vm);
            }
            else
            {
                mViewModelsToDeselect.Add(vm);
                selection.AddItemToSelection(vm);
            }
        }
        private void InvertIsSelected(IGalleryViewModelDefferedSelection selection, FrameworkElement item)
        {
            var vm = (IGalleryItemViewModel)item.DataContext;
            InvertIsSelected(selection, vm);
        }
        /// <summary>
        /// Without Ctrl, currently selected items whose index lies outside fromIndex to toIndex are
        /// removed first. Each index between the two ends, inclusive, is then added in either
        /// direction; for example, from 5 to 2 adds 5, 4, 3, 2.
        /// </summary>
        private void SelectItemsInRange(IGalleryViewModelDefferedSelection selection, int fromIndex, int toIndex)
        {
            // Holding down is ctrl adds to the existing selection.
            bool isCtrlDown = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
            if (!isCtrlDown)
            {
                // Remove previous selected items which are not in the new range (we skip the first one as we do not need to be removed).
                IGalleryItemViewModel[] selectedItems = mListBox.SelectedItems.OfType<IGalleryItemViewModel>().ToArray();
                for (int i = 1; i < selectedItems.Length; i++)
                {
                    IGalleryItemViewModel item = selectedItems[i];
                    int itemIndex = mListBox.Items.IndexOf(item);
                    if (itemIndex < fromIndex || itemIndex > toIndex)
                    {
                        // item was selected but is not in range.
                        selection.RemoveItemFromSelection(item);
                    }
                }
            }
            if (fromIndex > toIndex)
            {
                // Select from here to head.
                for (var i = fromIndex; i >= toIndex; i--)
                {
                    // A direct cast, so every item in that index range must be an
                    // IGalleryItemViewModel.
                    var oldItem = (IGalleryItemViewModel)mListBox.Items[i];
                    selection.AddItemToSelection(oldItem);
                }
            }
            else
            {
                // ToHere to X
                for (var i = fromIndex; i <= toIndex; i++)
                {
                    var newItem = (IGalleryItemViewModel)mListBox.Items[i];
                    selection.AddItemToSelection(newItem);
                }
            }
        }
        private IGalleryViewModel GetGalleryViewModel()
        {
            return mListBox.DataContext as IGalleryViewModel;
        }
    }
}
