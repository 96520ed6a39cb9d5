using System;
using System.Globalization;

namespace Connecter
{
    /// <summary>
    /// A width-to-height ratio kept as the reduced pair, so 1920x1080 and 16x9 are the same 16:9.
    /// A zero or negative size gives Zero.
    /// </summary>
    public sealed class AspectRatio : IEquatable<AspectRatio>
    {
        public static readonly AspectRatio Zero = new AspectRatio(0, 0);
        public static readonly AspectRatio One = new AspectRatio(1, 1);
        public static readonly AspectRatio Portrait = new AspectRatio(3, 4);
        public static readonly AspectRatio Landscape = new AspectRatio(4, 3);

        public static AspectRatio FromImageWidthAndHeight(int width, int height)
        {
            if (width <= 0 || height <= 0)
                return Zero;

            var divisor = GreatestCommonDivisor(width, height);
            return new AspectRatio(width / divisor, height / divisor);
        }

        /// <summary>
        /// The fraction closest to the value whose height is at most maxHeight, e.g. 1.7777 with 50
        /// gives 16:9.
        /// </summary>
        public static AspectRatio FromValue(double value, int maxHeight)
        {
            if (value <= 0 || maxHeight <= 0 || double.IsNaN(value) || double.IsInfinity(value))
                return Zero;

            int bestWidth = 0, bestHeight = 1;
            var bestError = double.MaxValue;
            for (int height = 1; height <= maxHeight; height++)
            {
                var width = (int)Math.Round(value * height);
                if (width <= 0) continue;

                var error = Math.Abs(value - (double)width / height);
                if (error < bestError)
                {
                    bestError = error;
                    bestWidth = width;
                    bestHeight = height;
                }
            }

            return FromImageWidthAndHeight(bestWidth, bestHeight);
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>
        /// Width divided by height; 0 for Zero.
        /// </summary>
        public double Value { get { return Height == 0 ? 0 : (double)Width / Height; } }

        /// <summary>
        /// Taller than wide is portrait, wider than tall landscape, equal sides square; Zero (no
        /// known ratio) has none.
        /// </summary>
        public ImageOrientation? Orientation
        {
            get
            {
                if (Width <= 0 || Height <= 0) return null;
                return Width < Height ? ImageOrientation.Portrait : Width > Height ? ImageOrientation.Landscape : ImageOrientation.Square;
            }
        }

        private AspectRatio(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public string ToWidthHeightDisplayString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1}", Width, Height);
        }

        public bool Equals(AspectRatio other)
        {
            return !ReferenceEquals(other, null) && Width == other.Width && Height == other.Height;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AspectRatio);
        }

        public override int GetHashCode()
        {
            return (Width * 397) ^ Height;
        }

        public static bool operator ==(AspectRatio left, AspectRatio right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(AspectRatio left, AspectRatio right)
        {
            return !(left == right);
        }

        private static int GreatestCommonDivisor(int a, int b)
        {
            while (b != 0)
            {
                var t = a % b;
                a = b;
                b = t;
            }
            return a;
        }
    }
}
