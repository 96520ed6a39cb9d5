/*
 * Extends the drag-drop behavior to an ItemsControl. When a drag enters, it records where the
 * pointer started. On each drag-over, it finds the item container under the pointer and packs
 * three things into the drag data: that item's data context, the drag direction since entry, and
 * which quadrant of the item the pointer is in. It then invokes the bound DragOver command. It
 * also snaps the drop preview adorner to the hovered item's left or right top corner.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Connecter.DragDrop;

namespace Connecter.Interactivity
{
    public class ItemsControlDragDropBehavior : DragDropBehavior
    {
        /// <summary>
        /// Pointer position in ItemsControl coordinates when the drag entered. Drag-over pairs it
        /// with the current position to build the drag direction, so it only holds a meaningful
        /// value once a drag-enter has been seen.
        /// </summary>
        private Point mStartingDragPositionRelativeToItemsControl;

        #region ItemsControl Dependency Property 
        public static readonly DependencyProperty ItemsControlProperty = DependencyProperty.Register(
            "ItemsControl",
            typeof(ItemsControl),
            typeof(ItemsControlDragDropBehavior),
            new PropertyMetadata());

        /// <summary>
        /// Must be set before drag events arrive, because the drag-over and adorner handlers
        /// resolve containers and positions against it.
        /// </summary>
        public ItemsControl ItemsControl
        {
            get { return (ItemsControl)this.GetValue(ItemsControlProperty); }
            set { this.SetValue(ItemsControlProperty, value); }
        }
        #endregion

        public static readonly DependencyProperty DragOverProperty = DependencyProperty.Register(
            "DragOver",
            typeof(ICommand),
            typeof(ItemsControlDragDropBehavior));

        /// <summary>
        /// Receives the drag's IDataObject on each drag-over that reaches an item, after the target
        /// data has been stored in it. A null command, or one whose CanExecute returns false, is
        /// skipped.
        /// </summary>
        public ICommand DragOver
        {
            get { return (ICommand)this.GetValue(DragOverProperty); }
            set { this.SetValue(DragOverProperty, value); }
        }

        protected override void OnDropTargetPreviewDragEnter(object sender, DragEventArgs e)
        {
            base.OnDropTargetPreviewDragEnter(sender, e);
            this.mStartingDragPositionRelativeToItemsControl = e.GetPosition(this.ItemsControl);
        }

        protected override void OnDropTargetPreviewDragOver(object sender, DragEventArgs e)
        {
            base.OnDropTargetPreviewDragOver(sender, e);

            var originalDependencyObject = e.OriginalSource as DependencyObject;
            if (originalDependencyObject == null) return;
            // Maps the element under the pointer to its item container. Over empty space or
            // outside any item this is null, and then no data is stored and the command is not
            // run.
            var item = ItemsControl.ContainerFromElement(originalDependencyObject) as FrameworkElement;

            if (item == null) return;

            var dragPosition = e.GetPosition(this.ItemsControl);

            var data = new DropTargetData(
                item.DataContext, 
                DragDirections.Create(this.mStartingDragPositionRelativeToItemsControl, dragPosition),
                this.GetMousePositionInsideElementData(item, e));

            // Any exception from storing the data is ignored, and the command still runs with
            // whatever the data object already holds.
            try
            {
                e.Data.SetData("Connecter.DropTargetData", data);
            }
            catch (System.Exception)
            {
            }

            this.ExecuteDragOverCommand(e.Data);
        }

        protected override void PositionAdorner(FrameworkElement adornedElement, Point mousePosRelativeToElement, DragEventArgs e)
        {
            if (this.mDropPreviewAdorner == null) return;

            var originalDependencyObject = e.OriginalSource as FrameworkElement;
            if (originalDependencyObject == null) return;
            var item = ItemsControl.ContainerFromElement(originalDependencyObject) as FrameworkElement;

            if (item == null) return;

            // The position is in ItemsControl coordinates, matching the item corners computed
            // below.
            var newPos = this.getAdornerPosition(e, item);
            this.mDropPreviewAdorner.PositionX = newPos.X;
            this.mDropPreviewAdorner.PositionY = newPos.Y;
            // Height follows the hovered item's height, so the preview spans the full row.
            this.mDropPreviewAdorner.Child.Height = item.ActualHeight;
                this.mDropPreviewAdorner.InvalidateArrange();
        }

        private void ExecuteDragOverCommand(IDataObject data)
        {
            var command = DragOver;

            if (command != null && command.CanExecute(data)) command.Execute(data);
        }

        private Point getAdornerPosition(DragEventArgs e, FrameworkElement dropTargetContainer)
        {
            // Both corners sit one unit left of the item's edges. For example, a 100-wide item at
            // X 40 gives 39 for the left corner and 139 for the right.
            var topLeft = dropTargetContainer.TranslatePoint(new Point(-1, 0), this.ItemsControl);
            var topRight = dropTargetContainer.TranslatePoint(new Point(dropTargetContainer.ActualWidth - 1, 0), this.ItemsControl);
            var mousePositionInsideDropTarget = this.GetMousePositionInsideElementData(dropTargetContainer, e);
            return mousePositionInsideDropTarget.IsMousePositionCloserToLeft ? topLeft : topRight;
        }

        private MousePositionInsideElementData GetMousePositionInsideElementData(FrameworkElement item, DragEventArgs e)
        {
            var mousePositionRelativeToItem = e.GetPosition(item);

            bool isMousePositionCloserToTop = false;
            bool isMousePositionCloserToLeft = false;
            var widthHalf = item.ActualWidth * 0.5;
            var heightHalf = item.ActualHeight * 0.5;

            // The comparisons are strict, so the exact midpoint counts as bottom or right. For a
            // height of 40, Y 20 is bottom.
            if (mousePositionRelativeToItem.Y < heightHalf)
                isMousePositionCloserToTop = true;

            if (mousePositionRelativeToItem.X < widthHalf)
                isMousePositionCloserToLeft = true;

            return new MousePositionInsideElementData(
                this.IsMouseCloseToCenter(item, mousePositionRelativeToItem),
                this.GetRelativeMousePosition(isMousePositionCloserToTop, isMousePositionCloserToLeft));
        }

        /// <summary>
        /// Every branch assigns a value, so the default is never returned.
        /// </summary>
        private RelativeMousePosition GetRelativeMousePosition(bool top, bool left)
        {
            RelativeMousePosition pos = default(RelativeMousePosition);

            if (top)
            {
                if (left)
                    pos = RelativeMousePosition.TopLeft;
                else
                    pos = RelativeMousePosition.TopRight;
            }
            else
            {
                if (left)
                    pos = RelativeMousePosition.BottomLeft;
                else
                    pos = RelativeMousePosition.BottomRight;
            }

            return pos;
        }

        private bool IsMouseCloseToCenter(FrameworkElement item, Point mousePositionRelativeToItem)
        {
            var widthQuarter = item.ActualWidth * 0.25;
            var heightQuarter = item.ActualHeight * 0.25;

            // Checks an inclusive inner box from a quarter to three quarters of each side. For a
            // 100 by 40 item, X 25 to 75 and Y 10 to 30 count as close to center.
            return
                (mousePositionRelativeToItem.Y) >= heightQuarter &&
                (mousePositionRelativeToItem.Y) <= (item.ActualHeight - heightQuarter) &&
                (mousePositionRelativeToItem.X) >= widthQuarter &&
                (mousePositionRelativeToItem.X) <= (item.ActualWidth - widthQuarter);
        }
    }
}
