/*
 * One-way XAML converter that uses the bound value as a resource key and returns the matching
 * application resource, such as an icon Geometry.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace sybelio.Markup.Converters
{
    /// <summary>
    /// Looks up an application resource (a Geometry) by its key.
    /// </summary>
    internal class IconIDToIconGometryConverter : MarkupConverter
    {
        protected override IValueConverter InitConverterInstance()
        {
            return new IconIDToIconGometryConverter();
        }

        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value throws InvalidCastException; an unknown key yields null from
            // TryFindResource rather than an exception.
            return Application.Current.TryFindResource((string)value);
        }

        protected override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
