/*
 * Extends a scroll viewer with two extra ways to scroll. Shift plus the mouse wheel moves
 * horizontally in fixed steps. Pressing on the horizontal scroll bar starts a drag that pans both
 * axes. The press handler records the start point and offset, and the three mouse overrides share
 * the mShouldScroll flag: mouse move pans while it is set, and mouse up clears it. Offsets are
 * stored in viewport-scaled units and converted back with the Project helpers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace Connecter.Controls
{
    public class ScrollViewerEx : ScrollViewer 
    {
        #region Constants

        /// <summary>
        /// Horizontal distance, in scroll offset units, moved per wheel notch while Shift is held.
        /// </summary>
        const Double ScrollWithMouseWheelDelta = 40;

        #endregion
        #region Datamembers

        /// <summary>
        /// Scroll offsets when the drag began, scaled by viewport/extent so they match mouse-pixel
        /// distances.
        /// </summary>
        Point mScrollStartOffset;
        Point mScrollStartPoint;
        Boolean mShouldScroll;

        #endregion
        #region Overrides

        #region OnApplyTemplate

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ScrollBar scrollBar = GetTemplateChild("PART_HorizontalScrollBar") as ScrollBar;
            if (scrollBar != null)
            {
                scrollBar.PreviewMouseDown += new MouseButtonEventHandler(OnScrollBarPreviewMouseDownEventHandler);
            }
        }

        #endregion
        #region OnPreviewMouseWheel

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);

            if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                // A negative delta (wheel turned toward the user) scrolls right, and a positive
                // delta scrolls left. Marking the event handled stops the normal vertical wheel
                // scroll.
                Double newHorizontalOffset = this.HorizontalOffset + (e.Delta < 0 ? ScrollWithMouseWheelDelta : -ScrollWithMouseWheelDelta);
                this.ScrollToHorizontalOffset(newHorizontalOffset);
                e.Handled = true;
            }
        }

        #endregion
        #region OnPreviewMouseMove

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            if (mShouldScroll)
            {
                Point inScrollViewerSpace = e.GetPosition(this);
                // Moves that land back on the press point are ignored, so a click without movement
                // does not scroll.
                if (inScrollViewerSpace != mScrollStartPoint)
                {
                    this.ScrollTo(inScrollViewerSpace);
                    e.Handled = true;
                }
            }
        }

        #endregion
        #region OnPreviewMouseUp

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);

            if (mShouldScroll)
            {
                mShouldScroll = false;
            }
        }

        #endregion

        #endregion
        #region Methods

        #region ScrollTo

        void ScrollTo(Point pointInScrollViewerSpace)
        {
            // Adds the mouse movement to the scaled start offset, then scales back. With viewport
            // 200 and extent 800 (ratio 0.25), offset 100 is stored as 25. A 10-pixel move gives
            // 35, which projects to offset 140. Each pixel of drag therefore moves the content
            // four units, like dragging the thumb.
            Double toX = this.ProjectX(this.mScrollStartOffset.X + (pointInScrollViewerSpace.X - this.mScrollStartPoint.X));
            Double toY = this.ProjectY(this.mScrollStartOffset.Y + (pointInScrollViewerSpace.Y - this.mScrollStartPoint.Y));
            this.ScrollToHorizontalOffset(toX);
            this.ScrollToVerticalOffset(toY);
        }

        #endregion
        #region ProjectX

        Double ProjectX(Double value)
        {
            return value / (this.ViewportWidth / this.ExtentWidth);
        }

        #endregion
        #region ProjectY

        Double ProjectY(Double value)
        {
            return value / (this.ViewportHeight / this.ExtentHeight);
        }

        #endregion
        #region UnprojectX

        Double UnprojectX(Double value)
        {
            return value * (this.ViewportWidth / this.ExtentWidth);
        }

        #endregion
        #region UnprojectY

        Double UnprojectY(Double value)
        {
            return value * (this.ViewportHeight / this.ExtentHeight);
        }

        #endregion
        #region OnScrollBarPreviewMouseDownEventHandler

        void OnScrollBarPreviewMouseDownEventHandler(Object sender, MouseButtonEventArgs e)
        {
            // A drag starts only while the pointer is over this viewer. The vertical offset is
            // captured as well, so the drag pans both axes.
            if (this.IsMouseOver)
            {
                this.mScrollStartPoint = e.GetPosition(this);
                this.mScrollStartOffset.X = this.UnprojectX(this.HorizontalOffset);
                this.mScrollStartOffset.Y = this.UnprojectY(this.VerticalOffset);
                this.mShouldScroll = true;
            }
        }

        #endregion

        #endregion
    }
}
