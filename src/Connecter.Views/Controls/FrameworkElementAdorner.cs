using System;
using System.Collections;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Connecter.Controls
{
    /// <summary>
    /// Shows a framework element in the adorner layer over another element. The child is placed
    /// at <see cref="PositionX"/>/<see cref="PositionY"/> when they are set (not NaN); otherwise
    /// by its alignment and the placement on each axis (inside the adorned element's bounds or
    /// outside, next to them), shifted by the offsets.
    /// </summary>
    public class FrameworkElementAdorner : Adorner
    {
        private FrameworkElement mChild;

        private readonly AdornerPlacement mHorizontalAdornerPlacement = AdornerPlacement.Inside;
        private readonly AdornerPlacement mVerticalAdornerPlacement = AdornerPlacement.Inside;

        public double OffsetX { get; set; }

        public double OffsetY { get; set; }

        public double PositionX { get; set; } = double.NaN;

        public double PositionY { get; set; } = double.NaN;

        public FrameworkElementAdorner(FrameworkElement adornerChildElement, FrameworkElement adornedElement)
            : base(adornedElement)
        {
            mChild = adornerChildElement;

            AddLogicalChild(adornerChildElement);
            AddVisualChild(adornerChildElement);
        }

        public FrameworkElementAdorner(FrameworkElement adornerChildElement, FrameworkElement adornedElement,
                                       AdornerPlacement horizontalAdornerPlacement, AdornerPlacement verticalAdornerPlacement,
                                       double offsetX, double offsetY)
            : this(adornerChildElement, adornedElement)
        {
            mHorizontalAdornerPlacement = horizontalAdornerPlacement;
            mVerticalAdornerPlacement = verticalAdornerPlacement;
            OffsetX = offsetX;
            OffsetY = offsetY;

            // The placement depends on the adorned element's size, so it is redone when that
            // size changes.
            adornedElement.SizeChanged += OnAdornedElementSizeChanged;
        }

        /// <summary>
        /// The element shown; null once disconnected.
        /// </summary>
        public FrameworkElement Child
        {
            get { return mChild; }
        }

        public new FrameworkElement AdornedElement
        {
            get { return (FrameworkElement)base.AdornedElement; }
        }

        /// <summary>
        /// Removes the child from this adorner, so that it can be shown elsewhere.
        /// </summary>
        public void DisconnectChild()
        {
            if (mChild == null)
            {
                return;
            }

            RemoveLogicalChild(mChild);
            RemoveVisualChild(mChild);
            mChild = null;
        }

        private void OnAdornedElementSizeChanged(object sender, SizeChangedEventArgs e)
        {
            InvalidateMeasure();
        }

        private double DetermineX()
        {
            switch (mChild.HorizontalAlignment)
            {
                case HorizontalAlignment.Left:
                    if (mHorizontalAdornerPlacement == AdornerPlacement.Outside)
                    {
                        return -mChild.DesiredSize.Width + OffsetX;
                    }
                    return OffsetX;

                case HorizontalAlignment.Right:
                    if (mHorizontalAdornerPlacement == AdornerPlacement.Outside)
                    {
                        return AdornedElement.ActualWidth + OffsetX;
                    }
                    return AdornedElement.ActualWidth - mChild.DesiredSize.Width + OffsetX;

                case HorizontalAlignment.Center:
                    return (AdornedElement.ActualWidth / 2) - (mChild.DesiredSize.Width / 2) + OffsetX;

                default:
                    return OffsetX;
            }
        }

        private double DetermineY()
        {
            switch (mChild.VerticalAlignment)
            {
                case VerticalAlignment.Top:
                    if (mVerticalAdornerPlacement == AdornerPlacement.Outside)
                    {
                        return -mChild.DesiredSize.Height + OffsetY;
                    }
                    return OffsetY;

                case VerticalAlignment.Bottom:
                    if (mVerticalAdornerPlacement == AdornerPlacement.Outside)
                    {
                        return AdornedElement.ActualHeight + OffsetY;
                    }
                    return AdornedElement.ActualHeight - mChild.DesiredSize.Height + OffsetY;

                case VerticalAlignment.Center:
                    return (AdornedElement.ActualHeight / 2) - (mChild.DesiredSize.Height / 2) + OffsetY;

                default:
                    return OffsetY;
            }
        }

        private double DetermineWidth()
        {
            if (!double.IsNaN(PositionX))
            {
                return mChild.DesiredSize.Width;
            }

            // A stretched child takes the adorned element's width.
            return mChild.HorizontalAlignment == HorizontalAlignment.Stretch
                ? AdornedElement.ActualWidth
                : mChild.DesiredSize.Width;
        }

        private double DetermineHeight()
        {
            if (!double.IsNaN(PositionY))
            {
                return mChild.DesiredSize.Height;
            }

            return mChild.VerticalAlignment == VerticalAlignment.Stretch
                ? AdornedElement.ActualHeight
                : mChild.DesiredSize.Height;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (mChild == null)
            {
                return new Size();
            }

            mChild.Measure(constraint);
            return mChild.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (mChild == null)
            {
                return finalSize;
            }

            double x = double.IsNaN(PositionX) ? DetermineX() : PositionX;
            double y = double.IsNaN(PositionY) ? DetermineY() : PositionY;
            mChild.Arrange(new Rect(x, y, DetermineWidth(), DetermineHeight()));
            return finalSize;
        }

        protected override int VisualChildrenCount
        {
            get { return mChild == null ? 0 : 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            if (mChild == null || index != 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }
            return mChild;
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                var list = new ArrayList();
                if (mChild != null)
                {
                    list.Add(mChild);
                }
                return list.GetEnumerator();
            }
        }
    }
}
