/*
 * Converts a bound double into a pixel GridLength, raising any value below 1 to 1, and converts
 * back by returning the GridLength's Value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using sybelio.Markup.Converters;

namespace Connecter.Markup.Converters
{
    internal class DoubleToPixelGridLengthConverter : MarkupConverter
    {
        /// <summary>
        /// Returns a new converter instance on each call.
        /// </summary>
        protected override IValueConverter InitConverterInstance()
        {
            return new DoubleToPixelGridLengthConverter();
        }

        protected override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws unless the value is a boxed double. For example, 0.4
            // becomes 1 pixel and 120 stays 120 pixels.
            var val = (double)value;
            if (val < 1.0)
                val = 1.0;
            return new GridLength(val, GridUnitType.Pixel);
        }

        protected override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((GridLength)value).Value;
        }
    }
}
