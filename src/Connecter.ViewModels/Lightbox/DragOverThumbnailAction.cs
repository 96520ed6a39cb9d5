/*
 * Handles a drag over a lightbox thumbnail by swapping the Index of the dragged thumbnail with
 * that of the thumbnail under the mouse. Execute reads the drop target data and the dragged view
 * model from the DataObject. It stops on a missing piece, a target that does not support drag and
 * drop, a drag over the dragged thumbnail itself, or a mouse position that does not call for a
 * swap.
 */
using Connecter.DragDrop;
using System;
using System.Windows;

namespace Connecter.ViewModels.Lightbox
{
    class DragOverThumbnailAction
    {
        readonly DataObject mDataObject;

        public DragOverThumbnailAction(DataObject dataObject)
        {
            mDataObject = dataObject;
        }

        public void Execute()
        {
            var dropTargetData = mDataObject.GetData("Connecter.DropTargetData") as DropTargetData;
            var draggedVM = mDataObject.GetData("Lightbox.Thumbnails.DragFormat") as LightboxThumbnailForItemViewModelBase;

            if (dropTargetData == null || draggedVM == null)
            {
                return;
            }

            var dropTargetVM = dropTargetData.DropTarget as LightboxThumbnailForItemViewModelBase;
            if (dropTargetVM == null)
            {
                return;
            }

            if (dropTargetVM.IsDragDropSupported == false)
            {
                return;
            }

            // Disallow drop over itself
            if (object.ReferenceEquals(draggedVM, dropTargetVM))
            {
                return;
            }

            if (ShouldUpdateIndex(dropTargetData) == false)
            {
                return;
            }

            UpdateIndex(draggedVM, dropTargetVM);
        }

        /// <summary>
        /// A swap needs the mouse past the target's middle in the drag direction: on the right side
        /// when moving left to right, and on the left side otherwise. Near the centre, nothing
        /// changes.
        /// </summary>
        bool ShouldUpdateIndex(DropTargetData dropTargetData)
        {
            if (dropTargetData.MousePosition.IsCloseToCenter)
            {
                return false;
            }

            if (dropTargetData.DragDirections.XAxis == DragDirectionInXAxis.LeftToRight)
            {
                return dropTargetData.MousePosition.IsMousePositionCloserToRight;
            }
            else
            {
                return dropTargetData.MousePosition.IsMousePositionCloserToLeft;
            }

        }

        void UpdateIndex(LightboxThumbnailForItemViewModelBase draggedVM, LightboxThumbnailForItemViewModelBase dropTargetVM)
        {
            // Only the two Index values are exchanged here.
            int draggedVMIndex = draggedVM.Index;
            draggedVM.Index = dropTargetVM.Index;
            dropTargetVM.Index = draggedVMIndex;
        }
    }
}
