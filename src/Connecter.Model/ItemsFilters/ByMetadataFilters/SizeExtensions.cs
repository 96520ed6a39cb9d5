// Written for the build: the Size.ToAspectRatio the metadata filters' processor calls (no part holds it).
using System;
using System.Windows;

namespace Connecter.Model.ItemsFilters.ByMetadataFilters
{
    internal static class SizeExtensions
    {
        /// <summary>
        /// The reduced width:height ratio of the size, its sides rounded to whole pixels; Zero for an
        /// empty size.
        /// </summary>
        public static AspectRatio ToAspectRatio(this Size size)
        {
            if (size.IsEmpty)
                return AspectRatio.Zero;
            return AspectRatio.FromImageWidthAndHeight((int)Math.Round(size.Width), (int)Math.Round(size.Height));
        }
    }
}
