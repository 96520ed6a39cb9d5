/*
 * Combines all bound boolean values with AND or with OR, chosen by a LogicOperation parameter, and
 * returns the bool result; the visibility subclasses build on it. A value equal to
 * DependencyProperty.UnsetValue counts as false.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Connecter.Markup.Converters
{
	public class LogicalMultiConverter : MarkupMultiConverter
	{
		protected override IMultiValueConverter InitConverterInstance()
		{
			return new LogicalMultiConverter();
		}

		protected override object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var firstValue = GetValue(values, 0);

			var logicOperation = (LogicOperation)parameter;

			// Any operation other than And falls through to OR. Index 0 seeds the result, so the
			// loops start at 1, and an empty values array throws at the first GetValue.
			if (logicOperation == LogicOperation.And)
			{
				for (var i = 1; i < values.Length; i++)
				{
					// &= and |= on bool do not short-circuit, so every value is still cast. A
					// value that is neither bool nor unset throws even after the result is
					// settled.
					firstValue &= GetValue(values, i);
				}
			}
			else
			{
				for (var i = 1; i < values.Length; i++)
				{
					firstValue |= GetValue(values, i);
				}
			}

			return firstValue;
		}

		protected override object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		private bool GetValue(object[] values, int idx)
		{
			var val = values[idx];

			if (val == DependencyProperty.UnsetValue)
			{
				return false;
			}

			return (bool)val;
		}
	}
}
