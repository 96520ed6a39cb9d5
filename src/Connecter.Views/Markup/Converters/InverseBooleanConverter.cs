using System;
using System.Windows.Data;
using sybelio.Markup.Converters;

namespace Connecter.Markup.Converters
{
	/// <summary>
	/// Negates a boolean both ways, e.g. a tree item's IsExpanded bound to a view model's IsCollapsed.
	/// </summary>
	public class InverseBooleanConverter : MarkupConverter
	{
		protected override IValueConverter InitConverterInstance()
		{
			return new InverseBooleanConverter();
		}

		protected override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return !(bool)value;
		}

		protected override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return !(bool)value;
		}
	}
}
