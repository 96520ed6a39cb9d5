/*
 * Decides whether a radio button is the checked one. values[0] is the checked RadioButton and
 * values[1] is this button's int index; the result is true when the name equals "radioButton" plus
 * the index. Any exception, such as a failed cast, returns null instead of a bool.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Connecter.Markup.Converters
{
	internal class RadioButtonCheckedMultiConverter : MarkupMultiConverter
	{
		protected override IMultiValueConverter InitConverterInstance()
		{
			return new RadioButtonCheckedMultiConverter();
		}

		protected override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			try
			{
				var checkedRadioButton = (RadioButton)values[0];
				var thisRadioButtonIndex = (int)values[1];

				// Index 2 matches only a button named radioButton2.
				if (checkedRadioButton.Name == ("radioButton" + thisRadioButtonIndex))
				{
					return true;
				}

				return false;
			}
			catch (Exception)
			{
				return null;
			}
		}

		protected override object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
}
