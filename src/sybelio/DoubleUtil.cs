using System;

namespace sybelio
{
    /// <summary>
    /// Comparisons of doubles that treat values a few rounding steps apart as equal.
    /// </summary>
    public static class DoubleUtil
    {
        // Smallest e with 1.0 + e != 1.0.
        private const double DBL_EPSILON = 2.2204460492503131e-016;

        /// <summary>
        /// The tolerance grows with the size of the values, so large numbers are compared
        /// relatively, small ones absolutely.
        /// </summary>
        public static bool AreClose(double value1, double value2)
        {
            if (value1 == value2)
                return true;

            double eps = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * DBL_EPSILON;
            double delta = value1 - value2;
            return (-eps < delta) && (eps > delta);
        }

        public static bool LessThan(double value1, double value2)
        {
            return (value1 < value2) && !AreClose(value1, value2);
        }

        public static bool GreaterThan(double value1, double value2)
        {
            return (value1 > value2) && !AreClose(value1, value2);
        }

        public static bool LessThanOrClose(double value1, double value2)
        {
            return (value1 < value2) || AreClose(value1, value2);
        }

        public static bool GreaterThanOrClose(double value1, double value2)
        {
            return (value1 > value2) || AreClose(value1, value2);
        }

        public static bool IsOne(double value)
        {
            return Math.Abs(value - 1.0) < 10.0 * DBL_EPSILON;
        }

        public static bool IsZero(this double value)
        {
            return Math.Abs(value) < 10.0 * DBL_EPSILON;
        }

        public static bool IsNaN(double value)
        {
            return double.IsNaN(value);
        }
    }
}
