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
            // WPF Color channels are already bytes, so the casts only widen the values.
            return System.Drawing.Color.FromArgb((int)color.A, (int)color.R, (int)color.G, (int)color.B);
        }
    }
}
