/*
 * Extension methods that format DateTime and TimeSpan values as fixed, culture-independent
 * strings, so output is the same on every machine locale.
 */
using System;
using System.Globalization;

namespace Connecter
{
    public static class DateTimeExtensions
    {
        public static String ToDateString(this DateTime dateTime)
        {
            return dateTime.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        }

        public static String ToConnecterDate(this DateTime dateTime)
        {
            // Upper-casing turns the invariant month abbreviation, such as Mar, into MAR.
            return dateTime.ToString("dd MMM yyyy", CultureInfo.InvariantCulture).ToUpper();
        }

        public static String ToConnecterDateAndTime(this DateTime dateTime)
        {
            return dateTime.ToString("dd MMM yyyy HH:mm", CultureInfo.InvariantCulture).ToUpper();
        }

        public static String ToConnecterDateAndTimeWithSeconds(this DateTime dateTime)
        {
            return dateTime.ToString("dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture).ToUpper();
        }

        public static String ToConnecterTime(this TimeSpan timeSpan)
        {
            // Colons must be escaped in custom TimeSpan formats; hh shows only the hours
            // component, so days are dropped.
            return timeSpan.ToString("hh\\:mm\\:ss", CultureInfo.InvariantCulture);
        }

        public static String ToConnecterTimeWithoutHours(this TimeSpan timeSpan)
        {
            // Hours and days are dropped, so 1h 05m 07s prints 05:07.
            return timeSpan.ToString("mm\\:ss", CultureInfo.InvariantCulture);
        }
    }
}
