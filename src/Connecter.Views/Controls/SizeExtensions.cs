using System.Windows;

namespace Connecter.Controls
{
    /// <summary>
    /// Size helpers for the panels' tile layout.
    /// </summary>
    static class SizeExtensions
    {
        /// <summary>
        /// Both dimensions times the factor, so the aspect ratio is kept.
        /// </summary>
        public static Size Scale(this Size size, double scaleFactor)
        {
            return new Size(size.Width * scaleFactor, size.Height * scaleFactor);
        }
    }
}
