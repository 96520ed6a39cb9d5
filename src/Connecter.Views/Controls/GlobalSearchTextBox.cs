/*
 * Search box that opens its adorner when keyboard focus enters it and closes it when a search
 * starts or when the user clicks elsewhere in the window. On Loaded it finds the host window and
 * the SearchTextBox, then hooks the window's preview mouse-down and the box's preview focus loss.
 * Focus moving into the adorner content is cancelled, so the box keeps focus while the adorner is
 * used.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using sybelio.Presentation.WPF;

namespace Connecter.Controls
{
    public class GlobalSearchTextBox : AdornedContentControl
    {
        private Window mParentWindow;
        private SearchTextBox mSearchBox;

        public GlobalSearchTextBox()
        {
            Loaded += OnLoaded;
        }

        private void OnSearchStarted(object sender, EventArgs e)
        {
            if (IsAdornerVisible)
            {
                // Moves keyboard focus out of the box to the window's first focusable element
                // before hiding the adorner.
                mParentWindow.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                IsAdornerVisible = false;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // First() throws if there is no Window ancestor, so the control must sit inside a
            // Window when Loaded fires.
            mParentWindow = this.Ancestors<Window>().First();
            Mouse.AddPreviewMouseDownHandler(mParentWindow, OnPreviewMouseDownEventHandler);

            this.mSearchBox = Content as SearchTextBox;
            if (this.mSearchBox == null)
            {
                // Fallback for when the content wraps the SearchTextBox instead of being it.
                mSearchBox = VisualTreeUtil.FindChild<SearchTextBox>((UIElement)Content);
            }

            Keyboard.AddPreviewLostKeyboardFocusHandler(mSearchBox, OnPreviewLostKeyboardFocusEventHandler);
            mSearchBox.SearchStarted += OnSearchStarted;
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);

            if ((bool)e.NewValue)
                IsAdornerVisible = true;
        }

        private void OnPreviewMouseDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            // A click outside this control closes the open adorner; focus moves on from the
            // clicked element, or from the window when the source is not a FrameworkElement.
            if (IsAdornerVisible && !IsMouseOverEx)
            {
                FrameworkElement focusElement = e.Source as FrameworkElement;
                if (focusElement != null)
                    focusElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                else
                    mParentWindow.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                IsAdornerVisible = false;
            }
        }

        private void OnPreviewLostKeyboardFocusEventHandler(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                // Marking the preview handled cancels the focus change when the new focus is the
                // adorner content or one of its children.
                bool handleEvent = ReferenceEquals(AdornerContent, e.NewFocus) ||
                 VisualTreeUtil.Children<UIElement>(AdornerContent).Any((child) => ReferenceEquals(child, e.NewFocus));
                if (handleEvent)
                    e.Handled = true;
            }
            catch (Exception)
            {
            }
        }
    }
}
