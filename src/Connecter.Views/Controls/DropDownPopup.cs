/*
 * Provides a popup that reports its opening and closing to PopupManager and closes itself in
 * response to clicks on its placement target. OnOpened subscribes preview mouse handlers on
 * PlacementTarget and OnClosed removes them, so those handlers run only while the popup is open.
 * Closing through IPopup either clears IsOpen, which leads to OnClosed and its PopupClosed notice,
 * or, if the popup is already closed, calls PopupClosed directly. Either way the manager hears of
 * the close.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Connecter.Controls
{
    public class DropDownPopup : Popup, IPopup
    {
        public static readonly DependencyProperty PropagateMouseEventsOnCloseProperty =
                    DependencyProperty.Register("PropagateMouseEventsOnClose", typeof(bool), typeof(DropDownPopup), new PropertyMetadata(true));

        public bool PropagateMouseEventsOnClose
        {
            get { return (bool)GetValue(PropagateMouseEventsOnCloseProperty); }
            set { SetValue(PropagateMouseEventsOnCloseProperty, value); }
        }

        public static readonly DependencyProperty DisableAutocloseProperty =
            DependencyProperty.Register("DisableAutoclose", typeof(bool), typeof(DropDownPopup), new PropertyMetadata(false));

        public bool DisableAutoclose
        {
            get { return (bool)GetValue(DisableAutocloseProperty); }
            set { SetValue(DisableAutocloseProperty, value); }
        }

        public static readonly DependencyProperty DisableMouseDownHandlingProperty =
            DependencyProperty.Register("DisableMouseDownHandling", typeof(bool), typeof(DropDownPopup), new PropertyMetadata(false));

        public bool DisableMouseDownHandling
        {
            get { return (bool)GetValue(DisableMouseDownHandlingProperty); }
            set { SetValue(DisableMouseDownHandlingProperty, value); }
        }

        public static readonly DependencyProperty CloseWithEscapeProperty =
            DependencyProperty.Register("CloseWithEscape", typeof(bool), typeof(DropDownPopup), new PropertyMetadata(true));

        public bool CloseWithEscape
        {
            get { return (bool)GetValue(CloseWithEscapeProperty); }
            set { SetValue(CloseWithEscapeProperty, value); }
        }

        /// <summary>
        /// Closes only when the pointer is over neither the popup nor its placement target, and a
        /// null PlacementTarget counts as not under the pointer. Returns true if it closed or was
        /// already closed, and false if it stayed open.
        /// </summary>
        bool IPopup.Close()
        {
            if (IsMouseOver == false)
            {
                if (PlacementTarget == null || PlacementTarget.IsMouseOver == false)
                {
                    if (IsOpen == true)
                    {
                        IsOpen = false;
                    }
                    else
                    {
                        // Clearing IsOpen would not reach OnClosed here because the popup is
                        // already shut, so the manager is told directly.
                        PopupManager.PopupClosed(this);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Works like Close but skips the pointer checks, so it ends with the manager notified in
        /// both branches.
        /// </summary>
        void IPopup.ForceClose()
        {
            if (IsOpen == true)
            {
                IsOpen = false;
            }
            else
            {
                PopupManager.PopupClosed(this);
            }
        }

        protected override void OnOpened(System.EventArgs e)
        {
            base.OnOpened(e);
            if (PlacementTarget != null)
            {
                PlacementTarget.PreviewMouseDown += OnPlacementTargetPreviewMouseDownEventHandler;
                PlacementTarget.PreviewMouseUp += OnPlacementTargetPreviewMouseUpEventHandler;
            }
            PopupManager.PopupOpened(this);
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            if (PlacementTarget != null)
            {
                PlacementTarget.PreviewMouseDown -= OnPlacementTargetPreviewMouseDownEventHandler;
                PlacementTarget.PreviewMouseUp -= OnPlacementTargetPreviewMouseUpEventHandler;
            }
            PopupManager.PopupClosed(this);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // Marking the event handled keeps clicks inside the popup from bubbling to elements
            // above it in the tree.
            e.Handled = true;
        }

        /// <summary>
        /// A mouse-up on the placement target while the pointer is outside the popup closes it and
        /// swallows the event, unless DisableAutoclose is set.
        /// </summary>
        private void OnPlacementTargetPreviewMouseUpEventHandler(object sender, MouseButtonEventArgs e)
        {
            if (DisableAutoclose == false)
            {
                if (IsMouseOver == false)
                {
                    IsOpen = false;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Marks a mouse-down on the placement target as handled while the pointer is outside the
        /// popup, so the target's own handlers do not receive it. DisableMouseDownHandling lets the
        /// event through.
        /// </summary>
        private void OnPlacementTargetPreviewMouseDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            if (IsMouseOver == false)
            {
                if (DisableMouseDownHandling == false)
                {
                    e.Handled = true;
                }
            }
        }

        UIElement IPopup.PlacementTarget
        {
            get { return PlacementTarget; }
        }

        bool IPopup.IsOpen
        {
            get { return IsOpen; }
        }
    }
}
