/*
 * Splits the panel into RowsCount by ColumnsCount equal cells and fills them with children in
 * reading order. Measure offers each child one cell. Arrange fills a reusable UniformPanelRow
 * whose height is finalSize.Height divided by the row count, and adds MarginBetweenRows between
 * rows. Children beyond rows times columns continue into further rows below. Any property change
 * invalidates measure.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Connecter.Controls
{
    /// <summary>
    /// A panel that asks its children to all be the same size,
    /// controlled by specifying the rows and columns in the panel.
    /// </summary>
    public class UniformPanel : Panel
    {
        /// <summary>
        /// Defaults to 1. A count of zero or less makes both measure and arrange skip the children.
        /// </summary>
        public static readonly DependencyProperty RowsCountProperty = DependencyProperty.Register("RowsCount", typeof(int), typeof(UniformPanel), new PropertyMetadata(1, OnRowsCountChanged));

        public static readonly DependencyProperty ColumnsCountProperty = DependencyProperty.Register("ColumnsCount", typeof(int), typeof(UniformPanel), new PropertyMetadata(1, OnColumnsCountChanged));

        public static readonly DependencyProperty MarginBetweenRowsProperty = DependencyProperty.Register("MarginBetweenRows", typeof(double), typeof(UniformPanel), new PropertyMetadata(0.0, OnMarginBetweenRowsChanged));

        public int RowsCount
        {
            get { return (int)GetValue(RowsCountProperty); }
            set { SetValue(RowsCountProperty, value); }
        }

        static void OnRowsCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UniformPanel)d).InvalidateMeasure();
        }

        public int ColumnsCount
        {
            get { return (int)GetValue(ColumnsCountProperty); }
            set { SetValue(ColumnsCountProperty, value); }
        }

        static void OnColumnsCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UniformPanel)d).InvalidateMeasure();
        }

        public double MarginBetweenRows
        {
            get { return (double)GetValue(MarginBetweenRowsProperty); }
            set { SetValue(MarginBetweenRowsProperty, value); }
        }

        static void OnMarginBetweenRowsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UniformPanel)d).InvalidateMeasure();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            var rows = RowsCount;
            var cols = ColumnsCount;
            double maxWidth = 0, maxHeight = 0;
            // Requiring positive counts keeps the cell divisions below from dividing by zero.
            if (Children.Count > 0 && rows > 0 && cols > 0)
            {
                // For example, 300 by 200 with 2 rows and 3 columns gives 100 by 100 cells.
                var height = availableSize.Height / rows;
                var width  = availableSize.Width  / cols;
                var childSize = new Size(width, height);

                // Every child must be a FrameworkElement, or this cast throws.
                foreach (FrameworkElement element in Children)
                {
                    element.Measure(childSize);
                    maxWidth = Math.Max(maxWidth, element.DesiredSize.Width);
                    maxHeight = Math.Max(maxHeight, element.DesiredSize.Height);
                }
                // Scaling the largest child by the counts gives the grid size needed if every cell
                // fit it. That size is used only for an infinite dimension.
                maxWidth *= cols;
                maxHeight *= rows;
            }
            // Claims the entire available size whatever the children request; an infinite
            // dimension takes the size the children request instead.
            return new Size(double.IsInfinity(availableSize.Width) ? maxWidth : availableSize.Width,
                            double.IsInfinity(availableSize.Height) ? maxHeight : availableSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var rows = RowsCount;
            var cols = ColumnsCount;
            if (Children.Count > 0 && rows > 0 && cols > 0)
            {
                var margin = MarginBetweenRows;
                // The margin is not taken out of the cell height, so rows extend past finalSize.
                // For example, 2 rows in 200 with a margin of 10 start at 0 and 110, and the
                // second ends at 210.
                var height = finalSize.Height / rows;
                var top    = 0.0;

                var row = new UniformPanelRow(new Size(finalSize.Width, height), cols);
                for (int i = 0; i < Children.Count; i++)
                {
                    row.Add((FrameworkElement)Children[i]);
                    if(row.IsFull)
                    {
                        row.Arrange(top);
                        top += row.Size.Height + margin;
                        row.Clear();
                    }
                }
                // Places the leftover partial row; when the count divided evenly, the row is empty
                // and nothing moves.
                row.Arrange(top);
            }
        
            return finalSize;
        }
    }
}
