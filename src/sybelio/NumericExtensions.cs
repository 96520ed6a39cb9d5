using System;

namespace Connecter
{
    /// <summary>
    /// Closeness tests written as extensions, for sizes and scales compared within a tolerance.
    /// </summary>
    public static class NumericExtensions
    {
        /// <summary>
        /// True when the two values differ by no more than the tolerance.
        /// </summary>
        public static bool IsCloseTo(this int value, int other, int tolerance)
        {
            return Math.Abs(value - other) <= tolerance;
        }

        /// <summary>
        /// True when the two values differ by no more than the tolerance.
        /// </summary>
        public static bool IsCloseTo(this double value, double other, double tolerance)
        {
            return Math.Abs(value - other) <= tolerance;
        }
    }
}
