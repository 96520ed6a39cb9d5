/*
 * Turns time spans and date-times into display strings, using invariant-culture custom formats for
 * spans and an extension method for dates.
 */
namespace Connecter
{
	using System;
	using System.Globalization;

	public static class DateTimeFormatter
	{
		public static string Format(TimeSpan timeSpan)
		{
			return timeSpan.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture);
		}

		public static string FormatWithoutHours(TimeSpan timeSpan)
		{
			// Hours is only the hours component, so a span of 1 day and 5 minutes has Hours 0 and
			// prints 05:00.
			if(timeSpan.Hours > 0)
			{
				return Format(timeSpan);
			}

			return timeSpan.ToString(@"mm\:ss", CultureInfo.InvariantCulture);
		}

		public static string FormatWithMilliseconds(TimeSpan timeSpan)
		{
			return timeSpan.ToString();
		}

		public static string Format(DateTime dateTime)
		{
			// DateTime.MinValue is treated as no value and gives an empty string.
			if(dateTime == DateTime.MinValue)
			{
				return string.Empty;
			}
			return string.Format("{0} h", dateTime.ToConnecterDateAndTime());
		}
	}
}
