using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace sybelio.Markup.Converters
{
    /// <summary>
    /// A value converter that XAML can use as a markup extension ({local:SomeConverter}) instead
    /// of a resource. Each use asks the derived class once for the instance it hands to the
    /// binding.
    /// </summary>
    public abstract class MarkupConverter : MarkupExtension, IValueConverter
    {
        private IValueConverter mConverter;

        protected abstract IValueConverter InitConverterInstance();

        protected abstract object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        protected abstract object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (mConverter == null)
            {
                mConverter = InitConverterInstance();
            }
            return mConverter;
        }

        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ConvertBack(value, targetType, parameter, culture);
        }
    }
}
