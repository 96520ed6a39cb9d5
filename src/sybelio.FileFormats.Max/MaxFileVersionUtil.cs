/*
 * Formats a version number as a name: floored values below 10 stay as they are, higher ones get
 * 1998 added, so 12.5 gives "2010".
 */
using System;

namespace Sybelio.FileFormats.Max
{
    public static class MaxFileVersionUtil
    {
        public static string GetVersionName(double ver)
        {
            int verValue = Convert.ToInt32(Math.Floor(ver));
            if (verValue < 10)
            {
                return verValue.ToString();
            }

            return (1998 + verValue).ToString();
        }
    }
}
