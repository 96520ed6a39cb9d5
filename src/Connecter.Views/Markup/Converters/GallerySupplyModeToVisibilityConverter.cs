/*
 * Shows an element only when the bound gallery supply mode is among the flags passed as
 * ConverterParameter, and collapses it otherwise. Both value and parameter are unboxed to
 * ItemsSupplyType, so the parameter must be an enum value rather than a string.
 */
using Connecter.Model;
using System;
using System.Windows;
using System.Windows.Data;
using sybelio.Markup.Converters;

namespace Connecter.Markup.Converters
{
	public class GallerySupplyModeToVisibilityConverter : MarkupConverter
	{
		protected override IValueConverter InitConverterInstance()
		{
			return new GallerySupplyModeToVisibilityConverter();
		}

		protected override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var gallerySupplyMode = (ItemsSupplyType)value;

			var supportSupplyMode = (ItemsSupplyType)parameter;

			// Undefined has to be caught here because HasFlag(Undefined) is true for every set, which would
			// always show the element.
			if (gallerySupplyMode == ItemsSupplyType.Undefined)
			{
				return Visibility.Collapsed;
			}

			// HasFlag requires every bit of the bound mode to be set in the parameter. With
			// parameter A|B, mode A or A|B shows, but A|C collapses.
			var visibility = supportSupplyMode.HasFlag(gallerySupplyMode) ? Visibility.Visible : Visibility.Collapsed;

			return visibility;
		}

		protected override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
