/*
 * Scales a number given as a string ConverterParameter by the ratio of the bound double to 1920.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using sybelio.Markup.Converters;

namespace Connecter.Markup.Converters
{
	internal class MeasureScaleFactorConverter : MarkupConverter
	{
		protected override IValueConverter InitConverterInstance()
		{
			return new MeasureScaleFactorConverter();
		}

		protected override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var baseScale = (double)value / 1920d;

			// For example, a bound 960 gives 0.5, so parameter "40" yields 20. double.Parse uses
			// the current thread culture, not the culture argument, and throws on a null or
			// non-numeric parameter.
			return double.Parse(parameter as string) * baseScale;
		}

		protected override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
