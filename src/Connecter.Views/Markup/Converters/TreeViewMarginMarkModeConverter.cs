/*
 * Gives the same depth-based left indent as TreeViewMarginConverter and adds a fixed right margin
 * of 13. A value that is not a TreeViewItem gets zero on all sides.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Connecter.Markup.Converters
{
	public class TreeViewMarginMarkModeConverter : System.Windows.Data.IValueConverter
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

			// Length 10 at depth 3 gives Thickness(30, 0, 13, 0).
			var length = Length * item.GetDepth();

			// 13 is the margin from the scroll bar
			var margin = new Thickness(length, 0, 13, 0);

			return margin;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion IValueConverter Members
	}
}
