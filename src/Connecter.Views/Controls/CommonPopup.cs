/*
 * A popup that reports itself to PopupManager when it opens and closes, and implements IPopup so
 * that other code can close it on request. Close only acts when the mouse is not over the popup
 * and CloseOnClickOutside is true. ForceClose acts with no conditions. Both set IsOpen to false,
 * which reaches PopupManager through OnClosed. When the popup is already closed, they notify
 * PopupManager directly. Mouse presses inside the popup are marked handled at the popup.
 */
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Connecter.Controls
{
    public class CommonPopup : Popup, IPopup
    {
        public static readonly DependencyProperty CloseOnClickOutsideProperty = DependencyProperty.Register("CloseOnClickOutside", typeof(bool), typeof(CommonPopup), new PropertyMetadata(true));

        public static readonly DependencyProperty PropagateMouseEventsOnCloseProperty = DependencyProperty.Register("PropagateMouseEventsOnClose", typeof(bool), typeof(CommonPopup), new PropertyMetadata(true));

        public static readonly DependencyProperty CloseWithEscapeProperty = DependencyProperty.Register("CloseWithEscape", typeof(bool), typeof(CommonPopup), new PropertyMetadata(true));

        public bool CloseOnClickOutside
        {
            get { return (bool)GetValue(CloseOnClickOutsideProperty); }
            set { SetValue(CloseOnClickOutsideProperty, value); }
        }

        public bool PropagateMouseEventsOnClose
        {
            get { return (bool)GetValue(PropagateMouseEventsOnCloseProperty); }
            set { SetValue(PropagateMouseEventsOnCloseProperty, value); }
        }

        public bool CloseWithEscape
        {
            get { return (bool)GetValue(CloseWithEscapeProperty); }
            set { SetValue(CloseWithEscapeProperty, value); }
        }

        /// <summary>
        /// Returns true when it closed the popup or reported it closed. Returns false, leaving the
        /// popup open, when the mouse is over it or CloseOnClickOutside is false.
        /// </summary>
        bool IPopup.Close()
        {
            if ((!IsMouseOver) && CloseOnClickOutside)
            {
                if (IsOpen)
                {
                    IsOpen = false;
                }
                else
                {
                    // IsOpen is already false, so setting it would not raise OnClosed;
                    // PopupManager is told directly instead, so it still hears of the close.
                    PopupManager.PopupClosed(this);
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same close path as Close but skips the mouse-over and CloseOnClickOutside checks, so the
        /// popup always ends closed and reported.
        /// </summary>
        void IPopup.ForceClose()
        {
            if (IsOpen)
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

            PopupManager.PopupOpened(this);
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);

            PopupManager.PopupClosed(this);
        }

        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // Marking the press handled stops it from routing on to ordinary handlers above the
            // popup.
            e.Handled = true;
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
