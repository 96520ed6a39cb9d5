using sybelio.Presentation.WPF;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Connecter.Views {
    /// <summary>
    /// Popup used as a context menu. With StaysOpen false it closes on a click outside it, and
    /// Escape also closes it.
    /// </summary>
    public class PlacementTargetBoundPopupContextMenu : Popup {
        public static readonly DependencyProperty CloseAutomaticalyProperty = DependencyProperty.Register(nameof(CloseAutomaticaly), typeof (bool), typeof (PlacementTargetBoundPopupContextMenu), new PropertyMetadata(true));
        public static readonly DependencyProperty PropagateMouseEventsProperty = DependencyProperty.Register(nameof(PropagateMouseEvents), typeof (bool), typeof (PlacementTargetBoundPopupContextMenu), new PropertyMetadata(true));
        private Window mWindow;

        /// <summary>
        /// Falls back to the application's main window when the popup has no Window ancestor in its
        /// visual tree.
        /// </summary>
        public static Window GetWindow(Popup popup) {
            var window = VisualTreeUtil.FindParent<Window>(popup);
            if (window == null) {
                window = Application.Current.MainWindow;
            }
            return window;
        }

        public bool CloseAutomaticaly {
            get { return (bool)GetValue(CloseAutomaticalyProperty); }
            set { SetValue(CloseAutomaticalyProperty, value); }
        }

        public bool PropagateMouseEvents {
            get { return (bool)GetValue(PropagateMouseEventsProperty); }
            set { SetValue(PropagateMouseEventsProperty, value); }
        }

        public PlacementTargetBoundPopupContextMenu() {
            StaysOpen = false;
        }

        protected override void OnOpened(EventArgs e) {
            base.OnOpened(e);
            mWindow = GetWindow(this);
            if (mWindow != null) {
                // Escape is also watched on the owning window, because the popup's own
                // OnPreviewKeyDown only sees keys routed through the popup.
                Keyboard.AddPreviewKeyDownHandler(mWindow, OnPreviewKeyDownEventhHandler);
            }
        }

        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);
            // The handler is removed and the window reference dropped on every close, so the next
            // open looks the window up again.
            if (mWindow != null) {
                Keyboard.RemovePreviewKeyDownHandler(mWindow, OnPreviewKeyDownEventhHandler);
                mWindow = null;
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e) {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Escape) {
                IsOpen = false;
            }
        }

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e) {
            base.OnPreviewMouseRightButtonDown(e);
            // When propagation is off, presses made while the mouse is not over the popup are
            // marked handled and stop routing there.
            if (PropagateMouseEvents == false) {
                e.Handled = IsMouseOver == false;
            }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e) {
            base.OnPreviewMouseLeftButtonDown(e);
            if (PropagateMouseEvents == false) {
                e.Handled = IsMouseOver == false;
            }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e) {
            base.OnPreviewMouseLeftButtonUp(e);
            // Releasing a button inside the popup closes it only when CloseAutomaticaly is true.
            Close();
        }

        protected override void OnPreviewMouseRightButtonUp(MouseButtonEventArgs e) {
            base.OnPreviewMouseRightButtonDown(e);
            Close();
        }

        private void OnPreviewKeyDownEventhHandler(object sender, KeyEventArgs e) {
            if (e.Key == Key.Escape) {
                IsOpen = false;
            }
        }

        private void Close() {
            if (CloseAutomaticaly) {
                IsOpen = false;
            }
        }
    }
}
