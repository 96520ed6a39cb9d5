/*
 * Returns true only when the bound Visibility is Visible; Hidden and Collapsed both give false.
 * Unlike the shadow multi-converters, it looks at no scroll position.
 */
using System;
using System.Windows.Data;
using System.Windows;
using sybelio.Markup.Converters;

namespace Connecter.Markup.Converters
{
	public class ScrollBarShadowVisibilityConverter : MarkupConverter
	{
		protected override IValueConverter InitConverterInstance()
		{
			return new ScrollBarShadowVisibilityConverter();
		}

		protected override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A value that is not a Visibility, null included, throws on this unboxing cast.
			Visibility visiblity = (Visibility)value;

			if (visiblity != Visibility.Visible)
			{
				return false;
			}

			return true;
		}

		protected override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
