/*
 * Builds a list of fully saturated, full-brightness RGB colors spaced evenly around the hue
 * circle.
 */
namespace Connecter.Media
{
    using System.Collections.Generic;
    using System.Windows.Media;

    using Color = System.Windows.Media.Color;

    public static class HsvColorSpace
    {
        /// <summary>
        /// Generates color from HSV colors space in RGB
        /// </summary>
        public static IReadOnlyList<Color> GenerateHsvSpectrumAsRgbColors()
        {
            var colors = new List<Color>();

            // Hues 0, 60, 120, 180, 240 and 300 give six colors.
            for (double h = 0; h < 360; h += 60)
            {
                colors.Add(ColorSpaceConverter.HsvToRgb(h, 1, 1));
            }

            // Repeats hue 0 so the seven-entry list ends where it began.
            colors.Add(ColorSpaceConverter.HsvToRgb(0, 1, 1));

            return colors;
        }
    }

}
