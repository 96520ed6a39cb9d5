using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Connecter.Markup.Converters
{
	/// <summary>
	/// A multi-value converter that XAML can use as a markup extension instead of a resource, the
	/// multi-binding counterpart of sybelio's MarkupConverter. Each use asks the derived class once
	/// for the instance it hands to the binding.
	/// </summary>
	public abstract class MarkupMultiConverter : MarkupExtension, IMultiValueConverter
	{
		private IMultiValueConverter mConverter;

		protected abstract IMultiValueConverter InitConverterInstance();

		protected abstract object Convert(object[] values, Type targetType, object parameter, CultureInfo culture);

		protected abstract object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture);

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			if (mConverter == null)
			{
				mConverter = InitConverterInstance();
			}
			return mConverter;
		}

		object IMultiValueConverter.Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			return Convert(values, targetType, parameter, culture);
		}

		object[] IMultiValueConverter.ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			return ConvertBack(value, targetTypes, parameter, culture);
		}
	}
}
