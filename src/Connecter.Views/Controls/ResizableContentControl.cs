/*
 * Lets a content control be resized by an outside drag driver. BeginResize sets IsResized and
 * raises a bubbling ResizeStarted event. Each TryUpdateRect raises Resizing and applies the step
 * itself only when no handler marked the event handled. EndResize clears the flag and raises
 * ResizeEnded. The new size comes from CalcDesiredRect, which moves only the dragged edge and
 * rejects a move that would not leave the span larger than MinWidth or MinHeight. GetLeft and
 * GetTop supply the origin for that calculation and can be overridden; this class applies only
 * width and height.
 */
using System.Windows;
using sybelio.Presentation.WPF.Controls;
using System.Windows.Markup;

namespace Connecter.Controls
{
    public class ResizableContentControl : System.Windows.Controls.ContentControl, IResizableRouted, IResizableBase
    {
        #region Constants
        /// <summary>
        /// All three events bubble, so an ancestor can watch resizes anywhere in its subtree; each
        /// is raised with this control as the source.
        /// </summary>
        public static readonly RoutedEvent ResizeStartedEvent = EventManager.RegisterRoutedEvent("ResizeStarted", RoutingStrategy.Bubble, typeof(ResizeRoutedEventHandler), typeof(ResizableContentControl));
        public static readonly RoutedEvent ResizeEndedEvent = EventManager.RegisterRoutedEvent("ResizeEnded", RoutingStrategy.Bubble, typeof(ResizeRoutedEventHandler), typeof(ResizableContentControl));
        public static readonly RoutedEvent ResizingEvent = EventManager.RegisterRoutedEvent("Resizing", RoutingStrategy.Bubble, typeof(ResizeRoutedEventHandler), typeof(ResizableContentControl));
        #endregion

        #region Events

        public event ResizeRoutedEventHandler ResizeStarted
        {
            add { AddHandler(ResizeStartedEvent, value); }
            remove { RemoveHandler(ResizeStartedEvent, value); }
        }

        public event ResizeRoutedEventHandler ResizeEnded
        {
            add { AddHandler(ResizeEndedEvent, value); }
            remove { RemoveHandler(ResizeEndedEvent, value); }
        }

        public event ResizeRoutedEventHandler Resizing
        {
            add { AddHandler(ResizingEvent, value); }
            remove { RemoveHandler(ResizingEvent, value); }
        }

        #endregion

        #region IResizable Members

        /// <summary>
        /// Becomes true in BeginResize and false in EndResize; it starts as false before any
        /// resize.
        /// </summary>
        public bool IsResized
        {
            get { return mIsResized; }
            private set { mIsResized = value; }
        }

        public void BeginResize()
        {
            IsResized = true;

            var newEventArgs = new ResizeRoutedEventArgs(ResizableContentControl.ResizeStartedEvent, this);
            RaiseEvent(newEventArgs);
        }

        public void EndResize()
        {
            IsResized = false;

            var newEventArgs = new ResizeRoutedEventArgs(ResizableContentControl.ResizeEndedEvent, this);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Resizing is raised before any size change, with the step attached as ResizingInfo. A
        /// handler that sets Handled takes over the step, and then Width and Height are left as
        /// they were.
        /// </summary>
        public void TryUpdateRect(RectResingInfo resizingInfo)
        {
            var newEventArgs = new ResizeRoutedEventArgs(ResizableContentControl.ResizingEvent, this) { ResizingInfo = resizingInfo };
            RaiseEvent(newEventArgs);

            if (!newEventArgs.Handled)
                UpdateRect(resizingInfo);
        }

        /// <summary>
        /// The base version writes only Width and Height. The left and top of the computed rect are
        /// dropped, so a subclass that must move its position for a left or top drag has to
        /// override this.
        /// </summary>
        protected virtual void UpdateRect(RectResingInfo resizingInfo)
        {
            var desiredRect = CalcDesiredRect(resizingInfo);
            Width = desiredRect.Width;
            Height = desiredRect.Height;
        }

        /// <summary>
        /// Applies the width and height of the rect, as the resize step above does; its left and
        /// top are not used.
        /// </summary>
        public void UpdateRect(Rect rect)
        {
            Width = rect.Width;
            Height = rect.Height;
        }

        #endregion

        #region private methods
        /// <summary>
        /// Starts from the rendered size (ActualWidth, ActualHeight), not Width. Example: left 0,
        /// ActualWidth 100, MinWidth 20. A right handle with WidthChange -30 gives newRight 70; 70
        /// &gt; 20, so the width becomes 70. A left handle with WidthChange 85 gives newLeft 85;
        /// 100 - 85 = 15 is not &gt; 20, so the step is dropped and the width stays 100. The test
        /// is strict, so a span exactly equal to MinWidth is also rejected.
        /// </summary>
        private Rect CalcDesiredRect(RectResingInfo resizingInfo)
        {
            double left = GetLeft();
            double right = left + ActualWidth;

            double top = GetTop();
            double bottom = top + ActualHeight;


            if (resizingInfo.IsWidthChanged())
            {
                // On the left side a positive change moves the left edge right and shrinks the
                // width; on the right side a positive change grows it.
                if (resizingInfo.IsResizingHandleOnLeftSide())
                {
                    var newLeft = left + resizingInfo.WidthChange;
                    if ((right - newLeft) > MinWidth)
                        left = newLeft;
                }
                else
                {
                    var newRight = right + resizingInfo.WidthChange;
                    if ((newRight - left) > MinWidth)
                        right = newRight;
                }
            }

            if (resizingInfo.IsHeightChanged())
            {
                // Same rule as the width: a positive change on the top handle lowers the top edge
                // and shrinks the height.
                if (resizingInfo.IsResizingHandleOnTopSide())
                {
                    var newTop = top + resizingInfo.HeightChange;
                    if (bottom - newTop > MinHeight)
                        top = newTop;
                }
                else
                {
                    var newBottom = bottom + resizingInfo.HeightChange;
                    if (newBottom - top > MinHeight)
                        bottom = newBottom;
                }
            }

            return new Rect(left, top, right - left, bottom - top);
        }

        /// <summary>
        /// Calculates the left.
        /// </summary>
        /// <returns>The left.</returns>
        protected virtual double GetLeft()
        {
            // Only right - left and bottom - top are applied, so in the base class the origin
            // value does not affect the resulting size.
            return 0.0;
        }

        /// <summary>
        /// Calculates the top.
        /// </summary>
        /// <returns>The top.</returns>
        protected virtual double GetTop()
        {
            return 0.0;
        }


        #endregion //private methods


        #region private vars
        //resizable interface
        private bool mIsResized;
        #endregion //private vars
    }
}
