// Written for the build: the month names the date-modified filter lists its entries by (no part holds them).
using System.Globalization;

namespace Connecter.Model.ItemsFilters.ByMetadataFilters
{
    internal static class IntExtensions
    {
        /// <summary>
        /// The name of the month numbered 1 (January) to 12, in the language of the program's texts.
        /// </summary>
        public static string GetMonthName(this int month)
        {
            return CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(month);
        }
    }
}
