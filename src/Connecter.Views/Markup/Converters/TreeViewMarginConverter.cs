/*
 * Indents a bound TreeViewItem with a left margin of Length times its tree depth; any other value
 * gets zero margin.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Connecter.Markup.Converters
{
	public class TreeViewMarginConverter : System.Windows.Data.IValueConverter
	{
		public double Length
		{
			get;
			set;
		}

		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var item = value as TreeViewItem;

			if (item == null)
			{
				return new Thickness(0);
			}

			// Length 16 at depth 2 gives a left margin of 32, and a root item gets 0. GetDepth
			// walks the visual tree again on every conversion.
			var length = Length * item.GetDepth();

			var margin = new Thickness(length, 0, 0, 0);

			return margin;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion IValueConverter Members
	}
}
