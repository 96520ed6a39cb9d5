using System.Windows.Controls;
using System.Windows.Input;

namespace Connecter.Views
{
    /// <summary>
    /// Represents a TreeView control which contains TreeViewItemExs.
    /// </summary>
    /// <remarks>
    /// TreeView control to forwarded events to its underlying view model.
    /// </remarks>
    class TreeViewEx : TreeView
    {
        /// <summary>
        /// Creates or identifies the element used to display a specified item.
        /// </summary>
        /// <returns>
        /// The element that is used to display the given item.
        /// </returns>
        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            // Every generated item container is a TreeViewItemEx, so nested items are created by
            // that type rather than by the plain TreeViewItem.
            return new TreeViewItemEx();
        }

        /// <summary>
        /// Determines if the specified item is (or is eligible to be) its own container.
        /// </summary>
        /// <param name="item">The item to check.</param>
        /// <returns>
        /// true if the item is (or is eligible to be) its own container; otherwise, false.
        /// </returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // An item that is already a TreeViewItemEx is used directly as its container; any
            // other item, including a plain TreeViewItem, gets wrapped in a new TreeViewItemEx.
            return item is TreeViewItemEx;
        }

        /// <summary>
        /// Raises the MouseLeftButtonDown event by invoking the underlying view models event.
        /// </summary>
        /// <param name="e">
        /// Event data for a mouse button event.
        /// </param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // When the view model claims the press, returning before the base call keeps
            // TreeView's own click handling, such as selection and focus, from also running;
            // marking it handled stops the routed event from bubbling further.
            if (this.TryDispatchMouseLeftButtonDown(e))
            {
                e.Handled = true;
                return;
            }

            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// Raises the MouseLeftButtonUp event by invoking the underlying view models event.
        /// </summary>
        /// <param name="e">
        /// Event data for a mouse button event.
        /// </param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (this.TryDispatchMouseLeftButtonUp(e))
            {
                e.Handled = true;
                return;
            }

            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Raises the MouseRightButtonDown event by invoking the underlying view models event.
        /// </summary>
        /// <param name="e">
        /// Event data for a mouse button event.
        /// </param>
        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            // The flag is only ever true inside this branch, so assigning it is the same as
            // setting Handled to true.
            bool handled = this.TryDispatchMouseRightButtonDown(e);
            if (handled)
            {
                e.Handled = handled;
                return;
            }

            base.OnMouseRightButtonDown(e);
        }

        /// <summary>
        /// Raises the MouseRightButtonUp event by invoking the underlying view models event.
        /// </summary>
        /// <param name="e">
        /// Event data for a mouse button event.
        /// </param>
        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            bool handled = this.TryDispatchMouseRightButtonUp(e);
            if (handled)
            {
                e.Handled = handled;
                return;
            }

            base.OnMouseRightButtonUp(e);
        }

        /// <summary>
        /// Raises the MouseWheel event by invoking the underlying view models event.
        /// </summary>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // Skipping the base call when handled also stops the default scrolling for this wheel
            // turn.
            if (this.TryDispatchMouseWheel(e))
            {
                e.Handled = true;
                return;
            }

            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Raises the KeyDown event by invoking the underlying view models event.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // A handled key skips TreeView's built-in keyboard navigation, such as arrow keys
            // moving the selection or expanding and collapsing nodes.
            if (this.TryDispatchKeyDown(e))
            {
                e.Handled = true;
                return;
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Raises the KeyUp event by invoking the underlying view models event.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            // KeyUp is dispatched on its own, so the view model may claim a release even when it
            // let the matching press through.
            if (this.TryDispatchKeyUp(e))
            {
                e.Handled = true;
                return;
            }

            base.OnKeyUp(e);
        }
    }
}
