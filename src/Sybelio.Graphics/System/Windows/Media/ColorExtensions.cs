namespace System.Windows.Media
{
    public static class ColorExtensions
    {
        /// <summary>
        /// Converts a <see cref="Color"/> into a <see cref="System.Drawing.Color"/>
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public static System.Drawing.Color ToDrawingColor(this Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
