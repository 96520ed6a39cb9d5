/*
 * Converts a WPF color to a System.Drawing color, copying the alpha, red, green and blue bytes
 * unchanged.
 */
using System.Drawing;

namespace System.Windows.Media
{
    public static class ColorExtensions
    {
        public static System.Drawing.Color ToDrawingColor(this Color color)
        {
            return System.Drawing.Color.FromArgb(
                color.A,
                color.R,
                color.G, 
                color.B);
        }
    }
}
