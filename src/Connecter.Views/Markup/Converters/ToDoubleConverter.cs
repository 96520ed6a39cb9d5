using System;
using System.Windows.Data;
using sybelio.Markup.Converters;

namespace Connecter.Markup.Converters
{
	/// <summary>
	/// Turns a boxed number of any type into a double, e.g. a slider's limits held as object (a
	/// float range's MinValue), which a binding's default conversion refuses; no number (no range)
	/// leaves the target's default.
	/// </summary>
	internal class ToDoubleConverter : MarkupConverter
	{
		protected override IValueConverter InitConverterInstance()
		{
			return new ToDoubleConverter();
		}

		protected override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return value == null ? System.Windows.DependencyProperty.UnsetValue : System.Convert.ToDouble(value);
		}

		protected override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
