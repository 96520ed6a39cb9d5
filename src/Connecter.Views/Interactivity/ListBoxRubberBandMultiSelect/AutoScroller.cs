/*
 * Scrolls an ItemsControl's ScrollViewer up or down while the mouse sits above or below its
 * content presenter, and sums the scroll changes so callers can map points back.
 * UpdateMousePosition scrolls at once when the timer is idle. Each step keeps the timer running
 * while the pointer stays outside, at an interval taken from the keyboard repeat speed. After
 * Register, each ScrollChanged seen while IsEnabled adds to the stored offset and raises
 * OffsetChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Connecter.Interactivity.ListBoxRubberBandMultiSelect
{
    internal sealed class AutoScroller
    {
        /// <summary>
        /// Pixels moved per scroll step, in either direction.
        /// </summary>
        private const int ScrollOffset = 40;
        private readonly DispatcherTimer mAutoScrollTimer;
        private readonly ItemsControl mItemsControl;
        private readonly ScrollViewer mScrollViewer;
        private readonly ScrollContentPresenter mScrollContent;
        private bool mIsEnabled;
        /// <summary>
        /// Sum of scroll deltas seen while enabled; zeroed whenever IsEnabled changes.
        /// </summary>
        private Point mOffset;
        /// <summary>
        /// Compared against zero and the presenter's ActualHeight, so it is read in the presenter's
        /// coordinates.
        /// </summary>
        private Point mMousePosition;

        private static int GetRepeatRate()
        {
            // A higher KeyboardSpeed gives a shorter interval; at 0 the interval is 400 ms.
            return 400 - (int)(SystemParameters.KeyboardSpeed * 11.838709677419354);
        }

        public bool IsEnabled
        {
            get
            {
                return this.mIsEnabled;
            }
            set
            {
                if (this.mIsEnabled != value)
                {
                    this.mIsEnabled = value;
                    // Any change stops a running timer and drops the old offset, so each period
                    // starts from zero.
                    this.mAutoScrollTimer.IsEnabled = false;
                    this.mOffset = default(Point);
                }
            }
        }

        public AutoScroller(ItemsControl itemsControl)
        {
            this.mItemsControl = itemsControl;
            this.mScrollViewer = ChildFinder.FindChild<ScrollViewer>(itemsControl);
            this.mAutoScrollTimer = new DispatcherTimer();
            mScrollContent = ChildFinder.FindChild<ScrollContentPresenter>(this.mScrollViewer);
            // Ticks re-check the last known position, so scrolling goes on while the mouse is held
            // still outside.
            this.mAutoScrollTimer.Tick += (s, e) => this.PreformScrollIfNecessary();
            this.mAutoScrollTimer.Interval = TimeSpan.FromMilliseconds(GetRepeatRate());
        }

        public void Register()
        {
            this.mScrollViewer.ScrollChanged += OnScrollChangedEventHandler;
        }

        public void UnRegister()
        {
            this.mScrollViewer.ScrollChanged -= OnScrollChangedEventHandler;
        }

        public event EventHandler<OffsetChangedEventArgs> OffsetChanged;

        public Point TranslatePoint(Point point)
        {
            // Subtracts the summed scroll, e.g. (10,100) after scrolling down 40 gives (10,60).
            return new Point(point.X - this.mOffset.X, point.Y - this.mOffset.Y);
        }

        public void UpdateMousePosition(Point mousePos)
        {
            this.mMousePosition = mousePos;

            // While the timer runs, ticks do the scrolling, so a move only updates the position.
            if (!this.mAutoScrollTimer.IsEnabled)
            {
                this.PreformScrollIfNecessary();
            }
        }

        private void PreformScrollIfNecessary()
        {
            bool needToScroll = false;

            if (this.mMousePosition.Y > this.mScrollContent.ActualHeight)
            {
                this.mScrollViewer.ScrollToVerticalOffset(this.mScrollViewer.VerticalOffset + ScrollOffset);
                needToScroll = true;
            }
            else if (this.mMousePosition.Y < 0)
            {
                this.mScrollViewer.ScrollToVerticalOffset(this.mScrollViewer.VerticalOffset - ScrollOffset);
                needToScroll = true;
            }

            // The timer stays on only after a step that scrolled.
            this.mAutoScrollTimer.IsEnabled = needToScroll;
        }

        private void OnScrollChangedEventHandler(object sender, ScrollChangedEventArgs e)
        {
            if (!this.IsEnabled)
            {
                return;
            }
            // NaN deltas count as zero, which keeps mOffset a number.
            double horizontalOffsetDelta = double.IsNaN(e.HorizontalChange) ? 0 : e.HorizontalChange;
            double verticalOffsetDelta = double.IsNaN(e.VerticalChange) ? 0 : e.VerticalChange;

            this.mOffset.X += horizontalOffsetDelta;
            this.mOffset.Y += verticalOffsetDelta;

            EventHandler<OffsetChangedEventArgs> handler = this.OffsetChanged;
            if (handler != null)
            {
                handler(this, new OffsetChangedEventArgs(horizontalOffsetDelta, verticalOffsetDelta));
            }
        }
    }
}
