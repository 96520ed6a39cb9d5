using System;
using System.Globalization;

namespace Connecter
{
    /// <summary>
    /// Small comparisons and formatting of numbers used by the preview ordering, the viewers and
    /// the property values.
    /// </summary>
    public static class NumberExtensions
    {
        /// <summary>
        /// True when the two positions are neighbours (differ by one).
        /// </summary>
        public static bool IsNextTo(this int value, int other)
        {
            return Math.Abs(value - other) == 1;
        }

        /// <summary>
        /// True when <paramref name="value"/> lies within the bounds, both included.
        /// </summary>
        public static bool IsBetween(this int value, int min, int max)
        {
            return value >= min && value <= max;
        }

        public static string ToInvariantCultureString(this double value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
