using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Connecter.Controls
{
    /// <summary>
    /// One row of a <see cref="FluidPreviewsPanel"/>. Its tiles are brought to one common height,
    /// keeping each tile's aspect ratio, and then scaled so that the row fills the panel width
    /// (tiles plus the gaps between them), but never taller than the row's maximum height.
    /// Per-row layout uses the row's own fitting scale; the placement calculator may give every
    /// row one common scale instead.
    /// </summary>
    class FluidPreviewsPanelSelfArrangingRow
    {
        private const double MarginX = 15.0;

        private readonly List<FluidPreviewsPanelRowEntry> mEntries;
        private readonly int mColumnsCount;
        private readonly double mWidth;
        private readonly double mMaxHeight;

        public FluidPreviewsPanelSelfArrangingRow(int columnsCount, double width, double maxHeight)
        {
            mColumnsCount = columnsCount;
            mWidth = width;
            mMaxHeight = maxHeight;
            mEntries = new List<FluidPreviewsPanelRowEntry>(Math.Max(columnsCount, 1));
        }

        public bool IsFull
        {
            get { return mEntries.Count >= mColumnsCount; }
        }

        public bool HasElements
        {
            get { return mEntries.Count > 0; }
        }

        public int Count
        {
            get { return mEntries.Count; }
        }

        /// <summary>
        /// The height the row asked for in its last measure; 0 for an empty row.
        /// </summary>
        public double DesiredHeight { get; private set; }

        /// <summary>
        /// The tallest rendered height among the row's tiles, known once they are arranged.
        /// </summary>
        public double AcqualHeight
        {
            get { return mEntries.Count == 0 ? 0 : mEntries.Max(e => e.Element.ActualHeight); }
        }

        public void Add(FrameworkElement element)
        {
            var entry = new FluidPreviewsPanelRowEntry(element);
            mEntries.Add(entry);
        }

        public void Clear()
        {
            mEntries.Clear();
            DesiredHeight = 0;
        }

        /// <summary>
        /// The scale that makes this row, with its tiles at one common height, exactly as wide as
        /// the panel, lowered where the row would otherwise be taller than its maximum height.
        /// </summary>
        public double FittingScaleFactor
        {
            get
            {
                NormalizeHeights();
                double tilesWidth = mEntries.Sum(e => e.CurrentSize.Width);
                double commonHeight = CommonHeight;
                if (tilesWidth <= 0 || commonHeight <= 0)
                {
                    return 1.0;
                }

                double availableWidth = Math.Max(0, mWidth - (MarginX * (mEntries.Count - 1)));
                double scale = availableWidth / tilesWidth;
                if (commonHeight * scale > mMaxHeight)
                {
                    scale = mMaxHeight / commonHeight;
                }
                return scale;
            }
        }

        /// <summary>
        /// Measures the tiles at the row's own fitting scale.
        /// </summary>
        public void Measure()
        {
            Measure(FittingScaleFactor);
        }

        /// <summary>
        /// Measures the tiles at the given scale of their common height.
        /// </summary>
        public void Measure(double scaleFactor)
        {
            NormalizeHeights();
            double height = 0;
            foreach (var entry in mEntries)
            {
                var size = entry.CurrentSize.Scale(scaleFactor);
                entry.Element.Measure(size);
                height = Math.Max(height, size.Height);
            }
            DesiredHeight = height;
        }

        /// <summary>
        /// Arranges the tiles left to right at the given top, at the row's own fitting scale.
        /// </summary>
        public void Arrange(double offsetY)
        {
            Arrange(offsetY, FittingScaleFactor);
        }

        public void Arrange(double offsetY, double scaleFactor)
        {
            NormalizeHeights();
            double x = 0;
            foreach (var entry in mEntries)
            {
                var size = entry.CurrentSize.Scale(scaleFactor);
                entry.Element.Arrange(new Rect(new Point(x, offsetY), size));
                x += size.Width + MarginX;
            }
        }

        private double CommonHeight
        {
            get { return mEntries.Count == 0 ? 0 : mEntries[0].CurrentSize.Height; }
        }

        /// <summary>
        /// Scales every tile to the first tile's height, so the row's tiles line up. Tiles already
        /// at that height are left as they are, so repeated calls change nothing.
        /// </summary>
        private void NormalizeHeights()
        {
            double commonHeight = CommonHeight;
            foreach (var entry in mEntries)
            {
                if (entry.CurrentSize.Height > 0 && entry.CurrentSize.Height != commonHeight)
                {
                    entry.ApplyScaleFactor(commonHeight / entry.CurrentSize.Height);
                }
            }
        }
    }
}
