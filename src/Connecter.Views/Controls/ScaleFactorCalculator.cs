/*
 * Computes a shrink-only factor that makes a row's entry widths fit the row width after reserving
 * MinMargin per entry.
 */
using System.Collections.Generic;
using System.Linq;
using Connecter.ViewModels;
using sybelio;

namespace Connecter.Controls
{
    static class ScaleFactorCalculator
    {
        public const double MinMargin = 10;

        public static double GetScaleFactorToFitElementsInRowWidth(IReadOnlyList<FluidPreviewsPanelRowEntry> rowEntries, double rowWidth)
        {
            // For example, with 3 entries in a 1000-wide row, 30 is reserved and 970 is left.
            // Widths summing to 1940 give 0.5, and a sum of 900 gives 1. The available width never
            // goes below 0.
            var margin = MinMargin * rowEntries.Count;
            var availableWidth = System.Math.Max(0, rowWidth - margin);

            var totalDesiredWidth = rowEntries.Sum(e => e.CurrentSize.Width);
            if (DoubleUtil.GreaterThan(totalDesiredWidth, availableWidth))
            {
                return availableWidth / totalDesiredWidth;
            }
            return 1;
        }
    }
}
