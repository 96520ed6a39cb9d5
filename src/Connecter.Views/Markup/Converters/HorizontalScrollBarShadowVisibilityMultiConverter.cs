/*
 * Returns a bool telling whether a scroll shadow is due at one edge. It reads values in the order
 * visibility, scroll position and extent height, and takes a VerticalAlignment parameter. A first
 * value that is not Visible gives false before the other values are read.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Connecter.Markup.Converters
{
	public class HorizontalScrollBarShadowVisibilityMultiConverter : MarkupMultiConverter
	{
		protected override IMultiValueConverter InitConverterInstance()
		{
			return new HorizontalScrollBarShadowVisibilityMultiConverter();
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
				// At the top edge the shadow appears once the scroll position passes 3: position 5
				// gives true and 2 gives false.
				return scrollPosition > 3;
			}

			double extentHeight = (double)values[2];

			// Any other alignment measures the distance left to the extent: extent 100 and
			// position 98 give 2, so false.
			return (extentHeight - scrollPosition) > 3;
		}

		protected override object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
