/*
 * Wraps children into rows of equal-width cells, with the column count chosen from break points
 * and the cell width equal to the available width divided by that count. Measure gives each child
 * the cell width and unlimited height, then sums the tallest child of each row. Arrange walks the
 * children in the same order with a reusable Row. Each full row is placed at a running offset, and
 * every child gets the cell width and the row's tallest desired height. There is no gap between
 * rows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Connecter.Controls;
using sybelio;

namespace Connecter.Controls
{
    /// <summary>
    /// http://www.codeproject.com/Articles/157970/A-Variable-Sized-WrapPanel-for-WPF
    /// </summary>
    public class FluidWrapPanel : Panel
    {
        /// <summary>
        /// Defaults to null in metadata; the constructor supplies a per-instance empty list.
        /// </summary>
        public static readonly DependencyProperty BreakPointsProperty = DependencyProperty.Register("BreakPoints", typeof(List<FluidPanelBreakPoint>), typeof(FluidWrapPanel), new PropertyMetadata(null, OnBreakPointsPropertyChanged));

        public List<FluidPanelBreakPoint> BreakPoints
        {
            get
            {
                return (List<FluidPanelBreakPoint>)GetValue(BreakPointsProperty);
            }
            set
            {
                SetValue(BreakPointsProperty, value);
            }
        }

        static void OnBreakPointsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as FluidWrapPanel).InvalidateMeasure();
        }

        public FluidWrapPanel()
        {
            BreakPoints = new List<FluidPanelBreakPoint>();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return MeasureOverrideHorizontal(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return ArrangeOverrideHorizontal(finalSize);
        }

        private Size MeasureOverrideHorizontal(Size availableSize)
        {
            if (Children.Count == 0)
            {
                return new Size(0, 0);
            }
            else
            {
                // The block side is width divided by column count, e.g. 900 wide with 3 columns
                // gives 300.
                var layoutData    = GetLayoutData(availableSize.Width);
                var blockSide     = layoutData.BlockSide;
                // An unbounded height lets each child report its natural height at the fixed cell
                // width.
                var childSize     = new Size(blockSide, double.PositiveInfinity);
                var maxRowHeight  = 0.0;

                var row = new FluidWrapPanel.Row(layoutData);
                foreach (UIElement child in Children)
                {
                    child.Measure(childSize);
                    row.Add(child);
                    if (row.IsFull)
                    {
                        // maxRowHeight holds the running total of row heights, each row counting
                        // its tallest child.
                        maxRowHeight += row.DesiredHeight;
                        row.Clear();
                    }
                }
                // Adds the last partial row; if the count divided evenly, the row is empty and
                // contributes 0.
                maxRowHeight += row.DesiredHeight;

                return new Size(availableSize.Width, maxRowHeight);
            }
        }

        /// <summary>
        /// Row heights come from DesiredSize, so this relies on the preceding measure pass having
        /// measured every child.
        /// </summary>
        private Size ArrangeOverrideHorizontal(Size finalSize)
        {
            if (Children.Count == 0)
            {
                return new Size(0, 0);
            }
            else
            {
                var layoutData = GetLayoutData(finalSize.Width);
                var currentY   = 0.0;

                var row = new Row(layoutData);
                foreach (UIElement child in Children)
                {
                    row.Add(child);
                    if(row.IsFull)
                    {
                        row.ArrangeElements(currentY);
                        currentY += row.DesiredHeight;
                        row.Clear();
                    }
                }
                // Places the leftover partial row; an empty row places nothing.
                row.ArrangeElements(currentY);
                return finalSize;
            }
        }

        /// <summary>
        /// Scans break points from last to first, taking index + 2 columns for the first that
        /// breaks, else 1. For example, with sizes [500], a width of 400 gives 1 column of 400, and
        /// a width of 800 gives 2 columns of 400.
        /// </summary>
        private LayoutData GetLayoutData(double availableSize)
        {
            int columnsCount = 1;
            for(int i = BreakPoints.Count - 1; i >= 0; i--)
            {
                if (BreakPoints[i].ShouldBreak(availableSize))
                {
                    columnsCount = i + 2;
                    break;
                }
            }
            return new LayoutData(availableSize / columnsCount, columnsCount, availableSize);
        }

        /// <summary>
        /// Buffers children until it holds ColumntsCount of them. IsFull tests equality, so callers
        /// check it after every Add and clear the row once full.
        /// </summary>
        class Row
        {
            public bool IsFull
            {
                get { return mElements.Count == mLayoutData.ColumntsCount; }
            }

            public double DesiredHeight
            {
                get
                {
                    if (mElements.Count != 0)
                    {
                        return mElements.Max(e => e.DesiredSize.Height);
                    }
                    else
                    {
                        return 0;
                    }
                }
            }

            public double AcqualHeight
            {
                get
                {
                    if (mElements.Count != 0)
                    {
                        return mElements.Max(e => e.RenderSize.Height);
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            
            List<UIElement> mElements = new List<UIElement>();
            private readonly LayoutData mLayoutData;

            public Row(LayoutData layoutData)
            {
                mLayoutData = layoutData;
                mElements = new List<UIElement>(layoutData.ColumntsCount);
            }


            public void Add(UIElement element)
            {
                mElements.Add(element);
            }

            public void Clear()
            {
                mElements.Clear();
            }

            /// <summary>
            /// Places elements left to right at multiples of BlockSide, e.g. x = 0, 300, 600. Each
            /// gets the row's tallest desired height so that cells in a row share a height.
            /// </summary>
            public void ArrangeElements(double offsetY)
            {
                double actualOffsetX = 0;
                double height = DesiredHeight;
                foreach (var element in mElements)
                {
                    var rect = new Rect(new Point(actualOffsetX, offsetY), new Size(mLayoutData.BlockSide, height));
                    element.Arrange(rect);
                    actualOffsetX += mLayoutData.BlockSide;
                }
            }
        }

        class LayoutData
        {
            public int ColumntsCount;
            public double Width;
            public double BlockSide;

            public LayoutData(double blockSide, int columnsCount, double width)
            {
                BlockSide = blockSide;
                ColumntsCount = columnsCount;
                Width = width;
            }


        }
    }
}
