/*
 * Shows an adorner as a context menu for a product view, opened either by a toggle button found in
 * the visual tree on load or by a right click. The button path places the adorner at a fixed
 * offset from the control. The right-click path places it at the mouse, flipping the offset left
 * or up when the menu would run past the main window's right container. A left click outside the
 * adorner, or the mouse leaving the control, hides it and unchecks the button, keeping the two in
 * step. Subclasses hook load and unload through OnLoaded and OnUnloaded.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Connecter.Controls;
using sybelio.Presentation.WPF;

namespace Connecter.Views
{
    public class AdornedWebProductView : AdornedContentControl
    {
        private static readonly int menuWidth = 115; //SolutionContextMenuWidth + horozintal padding;
        private static readonly int menuHeight = 96; //SolutionContextMenuHeight + vertical padding;

        private ToggleButton mShowContextMenuButton;

        public AdornedWebProductView()
        {
            Loaded += OnLoadedEventHandler;
            Unloaded += OnUnloadedEventHandler;
        }

        void OnLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            this.mShowContextMenuButton = VisualTreeUtil.FindChild<ToggleButton>(this, "btnShowContextMenu");
            // The field stays null until Loaded runs, and the click, hover and toggle handlers
            // below all use it.
            this.mShowContextMenuButton.Checked += OnShowContextMenuButtonChecked;
            this.mShowContextMenuButton.Unchecked += OnShowContextMenuButtonUnchecked;

            this.OnLoaded();
        }

        protected virtual void OnLoaded() { }

        void OnUnloadedEventHandler(object sender, RoutedEventArgs e)
        {
            this.OnUnloaded();
        }

        protected virtual void OnUnloaded() { }

        void OnShowContextMenuButtonChecked(object sender, RoutedEventArgs e)
        {
            // A fixed offset from the control, not the mouse, places the menu under the button.
            this.AdornerOffsetX = 3;
            this.AdornerOffsetY = 23;
            this.IsAdornerOffsetRelativeToMouse = false;
            if (this.IsAdornerVisible)
            {
                this.RefreshAdornerPlacement();
            }
            else
            {
                this.IsAdornerVisible = true;
            }
        }

        void OnShowContextMenuButtonUnchecked(object sender, RoutedEventArgs e)
        {
            this.IsAdornerVisible = false;
        }
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (this.IsAdornerVisible)
            {
                // Clicks inside the adorner leave it open so its items can be used.
                if (!this.IsMouseOverAdorner)
                {
                    this.IsAdornerVisible = false;
                    this.mShowContextMenuButton.IsChecked = false;
                }
            }
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            this.AdornerOffsetX = -1;
            this.AdornerOffsetY = -1;

            var itemsContainer = Application.Current.MainWindow.FindChildByName<ResizableContentControl>("PART_ResizableRightContainer");
            var mousePoint = e.GetPosition(itemsContainer);
            var itemsContainerWidth = itemsContainer.ActualWidth;
            var itemsContainerHeight = itemsContainer.ActualHeight;

            // E.g. with a 400-wide container and the mouse at X = 320, only 80 px remain, less
            // than 115, so the menu opens 115 px left of the mouse; at X = 200, 200 px remain and
            // the offset stays -1.
            if (itemsContainerWidth - mousePoint.X < AdornedWebProductView.menuWidth)
            {
                this.AdornerOffsetX = -AdornedWebProductView.menuWidth;
            }
            if (itemsContainerHeight - mousePoint.Y < AdornedWebProductView.menuHeight)
            {
                this.AdornerOffsetY = -AdornedWebProductView.menuHeight;
            }
            this.IsAdornerOffsetRelativeToMouse = true;
            if (this.IsAdornerVisible)
            {
                // If the button-opened menu is showing, unchecking the button hides it through the
                // Unchecked handler, so visibility is set back to true to reopen it at the mouse;
                // otherwise it is already mouse-placed and only needs moving.
                Nullable<bool> chechButtonValue = this.mShowContextMenuButton.IsChecked;
                if (chechButtonValue != null && (bool)(this.mShowContextMenuButton.IsChecked))
                {
                    this.mShowContextMenuButton.IsChecked = false;
                    this.IsAdornerVisible = true;
                }
                else
                {
                    this.RefreshAdornerPlacement();
                }
            }
            else
            {
                this.IsAdornerVisible = true;
            }
            // Marked handled so ancestors do not also react to the right click.
            e.Handled = true;
            base.OnMouseRightButtonDown(e);
        }

        protected override void OnIsMouseOverExChanged(bool newValue)
        {
            base.OnIsMouseOverExChanged(newValue);

            if (newValue == false)
            {
                this.IsAdornerVisible = false;
                this.mShowContextMenuButton.IsChecked = false;
            }
        }
    }
}
