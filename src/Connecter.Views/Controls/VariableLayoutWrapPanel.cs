/*
 * Lays children out in a grid of square cells, with the column count chosen from break points and
 * the side equal to the available width divided by that count. Measure offers each child a square
 * and reports enough height for every row. Arrange places children left to right and wraps to a
 * new row when less than one block of width remains. Rows have no gaps between them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Connecter.Controls;
using sybelio;

namespace Connecter.Controls
{
    /// <summary>
    /// http://www.codeproject.com/Articles/157970/A-Variable-Sized-WrapPanel-for-WPF
    /// </summary>
    public class VariableLayoutWrapPanel : Panel
    {
        public static readonly DependencyProperty BreakPointsProperty = DependencyProperty.Register("BreakPointsProperty", typeof(List<VariableLayoutBreakPoint>), typeof(VariableLayoutWrapPanel), new PropertyMetadata(null, OnBreakPointsPropertyChanged));

        public List<VariableLayoutBreakPoint> BreakPoints
        {
            get
            {
                return (List<VariableLayoutBreakPoint>)GetValue(BreakPointsProperty);
            }
            set
            {
                SetValue(BreakPointsProperty, value);
            }
        }

        static void OnBreakPointsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as VariableLayoutWrapPanel).InvalidateMeasure();
        }

        public VariableLayoutWrapPanel()
        {
            // Gives each panel its own empty list, so the break point scan has a list to read.
            BreakPoints = new List<VariableLayoutBreakPoint>();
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
                var layoutData = CalculateBlockSide(availableSize.Width);
                var blockSize  = layoutData.BlockSide;
                // Children are measured in a square cell, but their desired sizes are not read
                // back; the panel's height comes only from the row count.
                var childSize  = new Size(blockSize, blockSize);

                foreach (UIElement child in Children)
                {
                    child.Measure(childSize);
                }

                // For example, 7 children in 3 columns need ceil(7 / 3) = 3 rows, so the height is
                // 3 times the block side.
                int rows = (int)Math.Ceiling((double)Children.Count / layoutData.ColumntsCount);
                return new Size(availableSize.Width, rows * blockSize);
            }
        }

        private Size ArrangeOverrideHorizontal(Size finalSize)
        {
            if (Children.Count == 0)
            {
                return new Size(0, 0);
            }
            else
            {
                var layoutData = CalculateBlockSide(finalSize.Width);
                var blockSide = layoutData.BlockSide;
                var currentX = 0.0;
                var currentY = 0.0;

                foreach (UIElement child in Children)
                {
                    // Wraps when the remaining width is below one block. The currentX check keeps
                    // at least one child per row. For example, at 900 wide with a side of 300, the
                    // fourth child finds 0 left and starts a new row.
                    if (DoubleUtil.LessThan(finalSize.Width - currentX, blockSide) && currentX != 0)
                    {
                        currentY += blockSide;
                        currentX = 0;
                    }
                    var rect = new Rect(new Point(currentX, currentY), new Size(blockSide, blockSide));
                    child.Arrange(rect);
                    currentX += blockSide;
                }
                return finalSize;
            }
        }

        /// <summary>
        /// Scans break points from last to first, taking index + 2 columns for the first that
        /// breaks, else 1. For example, with sizes [400, 800], a width of 600 gives 2 columns with
        /// a side of 300.
        /// </summary>
        LayoutData CalculateBlockSide(double availableSize)
        {
            int columnsCount = 1;
            for (int i = BreakPoints.Count - 1; i >= 0; i--)
            {
                if (BreakPoints[i].ShouldBreak(availableSize))
                {
                    columnsCount = i + 2;
                    break;
                }
            }
            return new LayoutData(availableSize / columnsCount, columnsCount);
        }

        class LayoutData
        {
            public int ColumntsCount;
            public double BlockSide;

            public LayoutData(double blockSide, int columnsCount)
            {
                BlockSide = blockSide;
                ColumntsCount = columnsCount;
            }


        }
    }
}
