/*
 * Lets XAML bindings show an item's type as a shape, handing the type identifier straight to the
 * styling provider and returning whatever geometry it gives. Binding back from a shape to a type
 * throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Connecter.Model;
using sybelio.Markup.Converters;

namespace Connecter.Markup.Converters
{
	public class ItemTypeIdToGeometryConverter : MarkupConverter
	{
		/// <summary>
		/// A fresh instance is enough because this converter has no settable properties to copy.
		/// </summary>
		protected override IValueConverter InitConverterInstance()
		{
			return new ItemTypeIdToGeometryConverter();
		}

		protected override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Requires a boxed ItemTypeID value; the geometry comes entirely from
			// ItemStylingProvider.
			return ItemStylingProvider.GetGeometryForFileType((ItemTypeID)value);
		}

		protected override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
