/*
 * Moves a zoom scale up or down through a fixed ladder of values from 0.02 to 20. A scale that
 * lies between two steps snaps to the neighbouring step.
 */
using System.Linq;

namespace Connecter.Controls.ZoomAndPanControls
{
    internal class FixedContentScaleBehavior
    {
        public static double GetNewContentScale(ZoomMode zoomMode, double contentScale)
        {
            // Every mode other than ZoomIn zooms out.
            switch (zoomMode)
            {
                case ZoomMode.ZoomIn: return GetNewContentScaleZoomIn(contentScale);
            }

            return GetNewContentScaleZoomOut(contentScale);
        }

        /// <summary>
        /// Must stay sorted in ascending order, because both directions scan adjacent pairs and
        /// treat each pair as the bounds of a range.
        /// </summary>
        private static readonly double[] ContentScaleValues = new[]
        {
            0.02,
            0.05,
            0.1, 0.2, 0.3, 0.4, 0.5, 0.6, 0.7, 0.8, 0.9, 1d,
            1.25, 1.5, 1.75,
            2d, 2.5,
            3,
            5,
            7,
            10,
            20
        };

        private static double GetNewContentScaleZoomIn(double contentScale)
        {
            for (int i = 0; i < ContentScaleValues.Length - 1; i++)
            {
                var min = ContentScaleValues[i];
                var max = ContentScaleValues[i + 1];
                // A scale within the 0.01 tolerance of the upper step counts as already on it and
                // skips to the step after. For example, 0.995 becomes 1.25, not 1. Because this
                // check runs before the range check, a scale just below a step jumps past that
                // step.
                if (contentScale.IsCloseTo(max, 0.01))
                {
                    var indexOutOfRange = i + 2;
                    // Near the top step there is no step after, so a scale close to 20 stays at
                    // 20.
                    if (indexOutOfRange < ContentScaleValues.Length)
                    {
                        return ContentScaleValues[i + 2];
                    }
                    else
                    {
                        return ContentScaleValues.Last();
                    }
                }
                // Any other scale in the range from min up to, but not including, max moves up to
                // max. For example, 1.1 becomes 1.25.
                if (contentScale >= min && contentScale < max)
                {
                    return max;
                }
            }

            // Scales below the first step move up to it, or past it when already close to it.
            if (contentScale < ContentScaleValues.First())
            {
                return contentScale.IsCloseTo(ContentScaleValues.First(), 0.01) ? ContentScaleValues[1] : ContentScaleValues.First();
            }

            // Scales at or above the last step end up at the maximum of 20.
            return ContentScaleValues.Last();
        }

        private static double GetNewContentScaleZoomOut(double contentScale)
        {
            // Zooming out uses no tolerance, so 0.999 becomes 0.9 and 1.01 becomes 1.
            for (int i = 0; i < ContentScaleValues.Length - 1; i++)
            {
                var min = ContentScaleValues[i];
                var max = ContentScaleValues[i + 1];
                // A scale exactly on a step moves down one step, e.g. 1 becomes 0.9. Scales at or
                // below 0.02 return 0.02; scales above 20 return 20.
                if (contentScale > min && contentScale <= max)
                {
                    return min;
                }
            }

            if (contentScale > ContentScaleValues.Last())
            {
                return ContentScaleValues.Last();
            }

            // Also reached for NaN, which fails every comparison above and so becomes 0.02.
            return ContentScaleValues.First();
        }
    }
}
