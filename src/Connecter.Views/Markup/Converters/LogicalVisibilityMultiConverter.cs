/*
 * Takes the AND or OR result of LogicalMultiConverter and maps true to Visible and false to
 * Collapsed, so a false result removes the element from layout.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Connecter.Markup.Converters
{
	public class LogicalVisibilityMultiConverter : LogicalMultiConverter
	{
		protected override IMultiValueConverter InitConverterInstance()
		{
			return new LogicalVisibilityMultiConverter();
		}

		protected override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var result = (bool)base.Convert(values, targetType, parameter, culture);

			return result ? Visibility.Visible : Visibility.Collapsed;
		}
	}
}
