/*
 * Formats dates as upper-case day, abbreviated month and year text, optionally followed by 24-hour
 * hours and minutes.
 */
using System;
using System.Globalization;

namespace Connecter.ViewModels
{
	public static class DateTimeExtensions
	{
		public static string ToConnecterDate(this DateTime dateTime)
		{
			// The invariant culture keeps month abbreviations the same whatever the machine's
			// locale.
			return dateTime.ToString("dd MMM yyyy", CultureInfo.InvariantCulture).ToUpper();
		}

		public static string ToConnecterDateAndTime(this DateTime dateTime)
		{
			return dateTime.ToString("dd MMM yyyy HH:mm", CultureInfo.InvariantCulture).ToUpper();
		}
	}
}
