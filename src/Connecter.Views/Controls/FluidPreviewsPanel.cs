/*
 * Lays children out in rows, with the number per row taken from break points or a fixed maximum,
 * and separates rows by MarginY. With ArrangePerRow true, one FluidPreviewsPanelSelfArrangingRow
 * is filled with children in order, measured or arranged each time it is full, then cleared and
 * reused. Otherwise FluidPreviewsPanelElementsPlacementCalculator groups the children into rows,
 * and every row is sized with the calculator's SmallestScaleFactor. Measure and arrange each
 * rebuild their rows from the size they are given. Every property change invalidates measure.
 * RowsCount and ColumnsCount are reset to 0 at each measure and set again by the layout passes;
 * ColumnsCount is only set in per-row mode.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Connecter.Controls;

namespace Connecter.Controls
{
    /// <summary>
    /// http://www.codeproject.com/Articles/157970/A-Variable-Sized-WrapPanel-for-WPF
    /// </summary>
    class FluidPreviewsPanel : Panel, IPanel
    {
        /// <summary>
        /// Defaults to null in metadata; the constructor supplies an empty list so the break point
        /// scan always has a list to read.
        /// </summary>
        public static readonly DependencyProperty BreakPointsProperty =                     DependencyProperty.Register("BreakPoints",                      typeof(List<FluidPanelBreakPoint>), typeof(FluidPreviewsPanel), new PropertyMetadata(null, OnBreakPointsPropertyChanged));

        public static readonly DependencyProperty UseBreakpointsProperty =                  DependencyProperty.Register("UseBreakpoints",                   typeof(bool),                       typeof(FluidPreviewsPanel), new PropertyMetadata(true,   OnUseBreakpointsChanged));

        public static readonly DependencyProperty ArrangePerRowProperty =                   DependencyProperty.Register("ArrangePerRow",                    typeof(bool),                       typeof(FluidPreviewsPanel), new PropertyMetadata(true,   OnArrangePerRowChanged));

        public static readonly DependencyProperty MaxElementsPerRowCountProperty =          DependencyProperty.Register("MaxElementsPerRowCount",           typeof(int),                        typeof(FluidPreviewsPanel), new PropertyMetadata(3,      OnMaxElementsPerRowCountChanged));

        /// <summary>
        /// RowsCount is filled in during arrange, and ColumnsCount during per-row measure and
        /// arrange, so both reflect the last layout pass.
        /// </summary>
        public int RowsCount { get; private set; }
        public int ColumnsCount { get; private set; }

        public List<FluidPanelBreakPoint> BreakPoints
        {
            get { return (List<FluidPanelBreakPoint>)GetValue(BreakPointsProperty);          }
            set { SetValue(BreakPointsProperty,                           value);           }
        }
        static void OnBreakPointsPropertyChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as FluidPreviewsPanel).InvalidateMeasure();
        }

        public bool UseBreakpoints
        {
            get { return (bool)GetValue(UseBreakpointsProperty); }
            set { SetValue(UseBreakpointsProperty, value); }
        }

        static void OnUseBreakpointsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FluidPreviewsPanel)d).InvalidateMeasure();
        }

        public bool ArrangePerRow
        {
            get { return (bool)GetValue(ArrangePerRowProperty); }
            set { SetValue(ArrangePerRowProperty, value); }
        }

        static void OnArrangePerRowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FluidPreviewsPanel)d).InvalidateMeasure();
        }

        public int MaxElementsPerRowCount
        {
            get { return (int)GetValue(MaxElementsPerRowCountProperty); }
            set { SetValue(MaxElementsPerRowCountProperty, value); }
        }

        static void OnMaxElementsPerRowCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FluidPreviewsPanel)d).InvalidateMeasure();
        }


        public FluidPreviewsPanel()
        {
            // Each panel gets its own list rather than sharing one through property metadata.
            BreakPoints = new List<FluidPanelBreakPoint>();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Cleared on every measure so that an empty panel, which returns early, reports zero
            // rows and columns.
            RowsCount = 0;
            ColumnsCount = 0;
            if (Children.Count == 0)
            {
                return new Size(0, 0);
            }
            else if (ArrangePerRow)
            {
                return Measure_PerRow(availableSize);
            }
            else
            {
                return Measure_AllElement(availableSize);
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (Children.Count == 0)
            {
                return new Size(0, 0);
            }
            else if (ArrangePerRow)
            {
                return Arrange_PerRow(finalSize);
            }
            else
            {
                return Arrange_AllElements(finalSize);
            }
        }

        /// <summary>
        /// Scans break points from last to first and returns index + 2 for the first one that
        /// breaks, or 1 when none do. For example, with sizes [600, 1000], a width of 800 fails at
        /// index 1 and passes at index 0, giving 2; a width of 1200 gives 3, and 500 gives 1. With
        /// UseBreakpoints false, MaxElementsPerRowCount is used unchanged.
        /// </summary>
        int GetMaxElementsPerRowCount(Size availableSize)
        {
            if (UseBreakpoints)
            {
                var result = 1;
                for (int i = BreakPoints.Count - 1; i >= 0; i--)
                {
                    if (BreakPoints[i].ShouldBreak(availableSize.Width))
                    {
                        result = i + 2;
                        break;
                    }
                }
                return result;
            }
            else
            {
                return MaxElementsPerRowCount;
            }
        }

        Size Measure_AllElement(Size availableSize)
        {
            // The row width is the panel width, and the fourth argument is half that width, the
            // same value GetMaxRowHeight_PerRow gives per-row mode.
            var calculator = new FluidPreviewsPanelElementsPlacementCalculator(Children, GetMaxElementsPerRowCount(availableSize), availableSize.Width, availableSize.Width * 0.5);
            calculator.Run();

            double totalDesiredHeight = 0;
            foreach (var row in calculator.Rows)
            {
                row.Measure(calculator.SmallestScaleFactor);
                // MarginY is added after every row, the last one included, unlike per-row measure.
                totalDesiredHeight += row.DesiredHeight + MarginY;
            }

            return new Size(availableSize.Width, totalDesiredHeight);
        }

        /// <summary>
        /// Reruns the calculator on finalSize instead of reusing the measure result, so rows are
        /// regrouped for the arranged width.
        /// </summary>
        Size Arrange_AllElements(Size finalSize)
        {
            var calculator = new FluidPreviewsPanelElementsPlacementCalculator(Children, GetMaxElementsPerRowCount(finalSize), finalSize.Width, finalSize.Width * 0.5);
            calculator.Run();

            double top = 0;
            foreach (var row in calculator.Rows)
            {
                row.Arrange(top, calculator.SmallestScaleFactor);
                // Rows move down by AcqualHeight plus MarginY.
                top += row.AcqualHeight + MarginY;
            }

            RowsCount = calculator.Rows.Count;
            return finalSize;
        }

        /// <summary>
        /// Feeds children into one reusable row. Each full row is measured, its height plus MarginY
        /// is added, and the row is cleared. For example, 7 children in 3 columns give two full
        /// rows in the loop and a single-element row after it.
        /// </summary>
        Size Measure_PerRow(Size availableSize)
        {
            ColumnsCount = GetMaxElementsPerRowCount(availableSize);
            var row = new FluidPreviewsPanelSelfArrangingRow(ColumnsCount, availableSize.Width, GetMaxRowHeight_PerRow(ref availableSize));

            double desiredHeight = 0;
            foreach (FrameworkElement element in Children)
            {
                row.Add(element);
                if (row.IsFull)
                {
                    row.Measure();
                    desiredHeight += row.DesiredHeight + MarginY;
                    row.Clear();
                }
            }

            // Measures the final partial row, with no trailing margin. When the count divides
            // evenly, this row is empty at this point.
            row.Measure();
            desiredHeight += row.DesiredHeight;

            return new Size(availableSize.Width, desiredHeight + 2);
        }

        /// <summary>
        /// RowsCount starts at 1 for the row being filled and grows after each full row; an empty
        /// leftover row takes it back. For 6 children in 3 columns it goes 1, 2, 3, then down to 2.
        /// For 7 it ends at 3 with the partial row arranged.
        /// </summary>
        Size Arrange_PerRow(Size finalSize)
        {
            ColumnsCount = GetMaxElementsPerRowCount(finalSize);
            var row = new FluidPreviewsPanelSelfArrangingRow(ColumnsCount, finalSize.Width, GetMaxRowHeight_PerRow(ref finalSize));

            RowsCount = 1;
            double offsetY = 0;
            foreach (FrameworkElement element in Children)
            {
                row.Add(element);
                if (row.IsFull)
                {
                    row.Arrange(offsetY);
                    // Rows move down by DesiredHeight plus MarginY, the same sum per-row measure
                    // uses, so arranged rows match the measured height.
                    offsetY += row.DesiredHeight + MarginY;
                    row.Clear();
                    RowsCount++;
                }
            }
            if (row.HasElements)
            {
                row.Arrange(offsetY);
            }
            else
            {
                RowsCount--;
            }
            return finalSize;
        }

        double GetMaxRowHeight_PerRow(ref Size panelSize)
        {
            // The row height limit is half the panel width, e.g. 400 for an 800-wide panel; the
            // size is not modified.
            return panelSize.Width * 0.5;
        }

        /// <summary>
        /// Vertical gap between consecutive rows.
        /// </summary>
        private const double MarginY = 15.0;
    }
}
