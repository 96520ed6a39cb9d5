/*
 * Inverse of the plain visibility variant: the AND or OR result of LogicalMultiConverter collapses
 * the element when true and shows it when false.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Connecter.Markup.Converters
{
	public class LogicalVisibilityReversedMultiConverter : LogicalMultiConverter
	{
		protected override IMultiValueConverter InitConverterInstance()
		{
			return new LogicalVisibilityReversedMultiConverter();
		}

		protected override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var result = (bool)base.Convert(values, targetType, parameter, culture);

			return result ? Visibility.Collapsed : Visibility.Visible;
		}
	}
}
