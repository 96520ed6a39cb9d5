/*
 * Returns a bool telling whether an edge shadow is due. The values are visibility, scroll position
 * and extent height, and the VerticalAlignment parameter picks the top edge or the other edge. Its
 * logic matches HorizontalScrollBarShadowVisibilityMultiConverter.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Connecter.Markup.Converters
{
	public class ScrollBarShadowVisibilityMultiConverter : MarkupMultiConverter
	{
		protected override IMultiValueConverter InitConverterInstance()
		{
			return new ScrollBarShadowVisibilityMultiConverter();
		}

		protected override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			//Visiblity
			Visibility visiblity = (Visibility)values[0];

			if (visiblity != Visibility.Visible)
			{
				return false;
			}

			double scrollPosition = (double)values[1];

			VerticalAlignment alignment = (VerticalAlignment)parameter;

			if (alignment == VerticalAlignment.Top)
			{
				// The margin is strict: a position of exactly 3 still gives false, and 3.1 gives
				// true.
				return scrollPosition > 3;
			}

			// Extent height is read only when the alignment is not Top, so a Top binding can
			// supply just two values.
			double extentHeight = (double)values[2];

			return (extentHeight - scrollPosition) > 3;
		}

		protected override object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
