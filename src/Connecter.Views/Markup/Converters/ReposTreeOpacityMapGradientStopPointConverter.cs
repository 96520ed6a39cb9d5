/*
 * Turns a bound width into a gradient point on the x axis, moved left by SubstractAmount and never
 * below 0.
 */
using System;
using System.Windows;
using System.Windows.Data;
using sybelio.Markup.Converters;

namespace Connecter.Markup.Converters
{
	public class ReposTreeOpacityMapGradientStopPointConverter : MarkupConverter
	{
		public double SubstractAmount
		{
			get;
			set;
		}

		protected override IValueConverter InitConverterInstance()
		{
			// SubstractAmount is copied into the new instance; without this the returned converter
			// would subtract 0.
			return new ReposTreeOpacityMapGradientStopPointConverter()
			{
				SubstractAmount = this.SubstractAmount
			};
		}

		protected override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var actualWidth = (double)value;

			// Width 200 with an amount of 30 gives the point (170, 0); width 20 gives (0, 0).
			var newWidth = Math.Max(actualWidth - SubstractAmount, 0.0);

			return new Point(newWidth, 0.0);
		}

		protected override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
