/*
 * Maps a bound double to a star-sized GridLength that is never below 1, and maps a GridLength back
 * to its numeric value.
 */
using System;
using System.Windows;
using System.Windows.Data;
using sybelio.Markup.Converters;

namespace Connecter.Markup.Converters
{
	internal class DoubleToGridLengthConverter : MarkupConverter
	{
		protected override IValueConverter InitConverterInstance()
		{
			return new DoubleToGridLengthConverter();
		}

		protected override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double newValue = (double)value;

			// Never be smaller than one.
			if (newValue < 1)
			{
				newValue = 1;
			}

			// For example, 0.4 becomes 1* and 2.5 stays 2.5*. ConvertBack returns the stored
			// Value, so a clamped 0.4 comes back as 1.
			return new GridLength(newValue, GridUnitType.Star);
		}

		protected override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return ((GridLength)value).Value;
		}
	}
}
