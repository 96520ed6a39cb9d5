/*
 * Adds rubber-band selection to a GalleryListBox through the attached Enabled property, with one
 * behavior instance per list box kept in a static dictionary. Once the list box is loaded and its
 * ScrollContentPresenter is found, the behavior wires an AutoScroller, a SelectionAdorner, an
 * ItemsControlSelector and mouse handlers. A press inside the scroll content captures the mouse
 * and starts a selection. Each move updates the end point, the drawn rectangle and the selector.
 * Release does a last update, frees the capture and finishes. Auto-scroll offset changes shift the
 * selector's area and rerun the update.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Connecter.Controls;
using Connecter.Interactivity.ListBoxRubberBandMultiSelect;
using Connecter.ViewModels;
using Connecter.Views;

namespace Connecter.Interactivity
{
    public sealed class ListBoxRubberBandMultiSelectBehavior
    {
        /// <summary>
        /// Defaults to false. Each change of value runs IsEnabledChangedCallback, which creates or
        /// tears down the behavior for that list box.
        /// </summary>
        public static readonly DependencyProperty EnabledProperty = DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(ListBoxRubberBandMultiSelectBehavior), new UIPropertyMetadata(false, IsEnabledChangedCallback));
        /// <summary>
        /// Holds a strong reference to each enabled list box and its behavior until Enabled is set
        /// back to false.
        /// </summary>
        private static readonly Dictionary<ListBox, ListBoxRubberBandMultiSelectBehavior> msAttachedControls = new Dictionary<ListBox, ListBoxRubberBandMultiSelectBehavior>();
        private readonly GalleryListBox mListBox;
        private ScrollContentPresenter mScrollContent;
        private AutoScroller mAutoScroller;
        private ItemsControlSelector mSelector;
        private SelectionAdorner mSelectionRect;
        private bool mIsMouseCaptured;
        private Point mStartPosition;
        private Point mEndPosition;
        public static bool GetEnabled(DependencyObject obj) => (bool)obj.GetValue(EnabledProperty);
        public static void SetEnabled(DependencyObject obj, bool value) => obj.SetValue(EnabledProperty, value);
        static void IsEnabledChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Targets that are not a GalleryListBox are ignored in both directions.
            var listBox = d as GalleryListBox;
            if (listBox == null) return;

            if ((bool)e.NewValue)
            {
                // Single mode is raised to Extended so more than one item can be selected.
                // Multiple and Extended are left as they are.
                if (listBox.SelectionMode == SelectionMode.Single)
                {
                    listBox.SelectionMode = SelectionMode.Extended;
                }
                msAttachedControls.Add(listBox, new ListBoxRubberBandMultiSelectBehavior(listBox));
            }
            else
            {
                if (msAttachedControls.TryGetValue(listBox, out var behavior))
                {
                    msAttachedControls.Remove(listBox);
                    behavior.UnRegister();
                }
            }
        }
        private ListBoxRubberBandMultiSelectBehavior(GalleryListBox listBox)
        {
            mListBox = listBox;
            // If the list box is not loaded yet, registration waits for its Loaded event.
            if (mListBox.IsLoaded) Register();
            else mListBox.Loaded += OnListBoxLoadedEventHandler;
        }
        private bool Register()
        {
            // The presenter comes from the control template. If it is missing, Register returns
            // false, and the Loaded handler stays attached to try again on a later load.
            mScrollContent = ChildFinder.FindChild<ScrollContentPresenter>(mListBox);
            if (mScrollContent == null) return false;

            mAutoScroller = new AutoScroller(mListBox);
            mAutoScroller.Register();
            mAutoScroller.OffsetChanged += OnAutoScrollerOffsetChangedEventHandler;

            mSelectionRect = new SelectionAdorner(mScrollContent);
            // The rectangle is drawn on the scroll content's adorner layer, so its SelectionArea
            // is in scroll-content coordinates.
            mScrollContent.AdornerLayer.Add(mSelectionRect);

            mSelector = new ItemsControlSelector(mListBox);

            // Make sure the selection (i.e. this behavior) has priority!
            mListBox.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDownEventHandler;
            mListBox.MouseLeftButtonDown += OnMouseLeftButtonDownEventHandler;
            mListBox.MouseLeftButtonUp += OnMouseLeftButtonUpEventHandler;
            mListBox.MouseMove += OnMouseMoveEventHandler;

            return true;
        }
        private void UnRegister()
        {
            mListBox.Loaded -= OnListBoxLoadedEventHandler;
            // If Register never succeeded, nothing else was wired, so only the Loaded handler
            // needs removing.
            if (mScrollContent == null) return;
            StopSelection();
            mScrollContent.AdornerLayer.Remove(mSelectionRect);
            mListBox.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDownEventHandler;
            mListBox.MouseLeftButtonDown -= OnMouseLeftButtonDownEventHandler;
            mListBox.MouseLeftButtonUp -= OnMouseLeftButtonUpEventHandler;
            mListBox.MouseMove -= OnMouseMoveEventHandler;
            mAutoScroller.UnRegister();
        }
        private void StartSelection(Point location)
        {
            // Without Shift, the existing selection is cleared when the drag starts. With Shift,
            // it is kept and can be extended.
            if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                mListBox.SelectedItems.Clear();
            mListBox.Focus();

            mStartPosition = location;
            mEndPosition = location;
            mSelector.StartSelection();
            mSelectionRect.Reset();
            mSelectionRect.IsEnabled = true;
            mAutoScroller.IsEnabled = true;
        }
        private void UpdateSelection()
        {
            // The start point passes through the auto scroller's TranslatePoint, while the end
            // point is used as recorded.
            Point correctedStartPosition = mAutoScroller.TranslatePoint(mStartPosition);

            double left = Math.Min(correctedStartPosition.X, mEndPosition.X);
            double top = Math.Min(correctedStartPosition.Y, mEndPosition.Y);
            // Example: start (100, 50) and end (40, 120) give left 40, top 50, width 60 and height
            // 70.
            double width = Math.Abs(mEndPosition.X - correctedStartPosition.X);
            double height = Math.Abs(mEndPosition.Y - correctedStartPosition.Y);

            var area = new Rect(left, top, width, height);
            mSelectionRect.SelectionArea = area;

            // The adorner uses scroll-content coordinates, but the selector measures containers
            // relative to the list box, so the rectangle is translated into that space.
            Point scrollContentTopLeft = mScrollContent.TranslatePoint(area.TopLeft, mListBox);
            Point scrollContentBottomRight = mScrollContent.TranslatePoint(area.BottomRight, mListBox);
            // The uncorrected start and end points go along so the selector can work out the drag
            // direction.
            mSelector.UpdateSelection(mStartPosition, mEndPosition, new Rect(scrollContentTopLeft, scrollContentBottomRight));
        }
        private void StopSelection()
        {
            mSelectionRect.IsEnabled = false;
            mAutoScroller.IsEnabled = false;
            mSelector.FinishSelection();
        }
        private bool TryStartSelectionFromMouse(MouseButtonEventArgs e)
        {
            Point mouseLocationInScrollContentSpace = e.GetPosition(mScrollContent);
            // Only presses inside the presenter's bounds start a selection, with the right and
            // bottom edges excluded.
            if (mouseLocationInScrollContentSpace.X >= 0.0 && mouseLocationInScrollContentSpace.X < mScrollContent.ActualWidth &&
                mouseLocationInScrollContentSpace.Y >= 0.0 && mouseLocationInScrollContentSpace.Y < mScrollContent.ActualHeight)
            {
                mIsMouseCaptured = mScrollContent.CaptureMouse();
                if (mIsMouseCaptured)
                {
                    StartSelection(mouseLocationInScrollContentSpace);
                    // The flag stays set until button up. While it is set,
                    // OnMouseLeftButtonDownEventHandler does not start another selection.
                    UIState.Instance.IsDragSelectOverMultipleItemsEnabled = true;
                    return true;
                }
            }
            return false;
        }
        void OnListBoxLoadedEventHandler(object sender, EventArgs e)
        {
            if (Register())
            {
                mListBox.Loaded -= OnListBoxLoadedEventHandler;
            }
        }
        void OnPreviewMouseLeftButtonDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            // Only with Shift does the tunnelling handler try to start, so a Shift-press can begin
            // a band before other handlers see the event; marking it handled stops it there.
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
                e.Handled = TryStartSelectionFromMouse(e);
        }
        void OnMouseLeftButtonDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            // Without that, only single clicks start a selection here, so a double-click does not
            // begin a band.
            if (e.ClickCount == 1 && !UIState.Instance.IsDragSelectOverMultipleItemsEnabled)
            {
                e.Handled = TryStartSelectionFromMouse(e);
            }
        }
        void OnMouseMoveEventHandler(object sender, MouseEventArgs e)
        {
            if (!mIsMouseCaptured) return; // May happen when ClickCount is not 1. Prevents selecting along after the drag stops.

            mEndPosition = e.GetPosition(mScrollContent);
            mAutoScroller.UpdateMousePosition(mEndPosition);
            UpdateSelection();
        }
        void OnMouseLeftButtonUpEventHandler(object sender, MouseButtonEventArgs e)
        {
            // Cleared before the early return, so even an ignored release resets the flag.
            UIState.Instance.IsDragSelectOverMultipleItemsEnabled = false;
            if (e.ClickCount != 1 || !mIsMouseCaptured)
                return;

            // We could've missed the last event from OnMouseMove() looking at it now.
            UpdateSelection();

            mEndPosition = e.GetPosition(mScrollContent);
            mAutoScroller.UpdateMousePosition(mEndPosition);

            mIsMouseCaptured = false;
            // Capture is released before StopSelection hides the rectangle and ends the deferred
            // selection.
            mScrollContent.ReleaseMouseCapture();
            StopSelection();
        }
        void OnAutoScrollerOffsetChangedEventHandler(object sender, OffsetChangedEventArgs e)
        {
            // The stored area is shifted by the scroll amounts before the rectangle is recomputed
            // from the new offset.
            mSelector.ScrollArea(e.HorizontalChange, e.VerticalChange);
            UpdateSelection();
        }
    }
}
