using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Connecter.Controls
{
    /// <summary>
    /// Splits a <see cref="FluidPreviewsPanel"/>'s children into rows of at most the given number
    /// of tiles, and finds the smallest of the rows' fitting scales, which the panel then uses
    /// for every row so that all tiles share one scale and no row is wider than the panel.
    /// </summary>
    class FluidPreviewsPanelElementsPlacementCalculator
    {
        private readonly UIElementCollection mChildren;
        private readonly int mMaxElementsPerRowCount;
        private readonly double mWidth;
        private readonly double mMaxRowHeight;

        public FluidPreviewsPanelElementsPlacementCalculator(UIElementCollection children, int maxElementsPerRowCount, double width, double maxRowHeight)
        {
            mChildren = children;
            mMaxElementsPerRowCount = Math.Max(1, maxElementsPerRowCount);
            mWidth = width;
            mMaxRowHeight = maxRowHeight;
            Rows = new List<FluidPreviewsPanelSelfArrangingRow>();
            SmallestScaleFactor = 1.0;
        }

        public List<FluidPreviewsPanelSelfArrangingRow> Rows { get; private set; }

        public double SmallestScaleFactor { get; private set; }

        public void Run()
        {
            Rows.Clear();

            FluidPreviewsPanelSelfArrangingRow row = null;
            foreach (UIElement child in mChildren)
            {
                var element = child as FrameworkElement;
                if (element == null)
                {
                    continue;
                }

                if (row == null || row.IsFull)
                {
                    row = new FluidPreviewsPanelSelfArrangingRow(mMaxElementsPerRowCount, mWidth, mMaxRowHeight);
                    Rows.Add(row);
                }
                row.Add(element);
            }

            double smallest = double.PositiveInfinity;
            foreach (var r in Rows)
            {
                smallest = Math.Min(smallest, r.FittingScaleFactor);
            }
            SmallestScaleFactor = double.IsInfinity(smallest) ? 1.0 : smallest;
        }
    }
}
