using System;
using System.Drawing;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// Conversions of the pixel sizes the thumbnail actions take (written from Generate3mfThumbnailAction's calls).
    /// </summary>
    internal static class SizeExtensions
    {
        /// <summary>
        /// The larger of width and height, the big side a thumbnail request names.
        /// </summary>
        public static int GetLargestSide(this Size size)
        {
            return Math.Max(size.Width, size.Height);
        }

        public static System.Windows.Size ToSystemWindowSize(this Size size)
        {
            return new System.Windows.Size(size.Width, size.Height);
        }
    }
}
