/*
 * Turns a bound FrameworkElement into a new Image with the element's current rendered width and
 * height. The binding path passes any non-null value to the static Convert. That method reuses the
 * Source of an element that is already an Image. Any other element is captured through
 * CaptureScreen.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using sybelio.Presentation.WPF.Media;
using sybelio.Markup.Converters;

namespace Connecter.Markup.Converters
{
	public class CaptureFremeworkElementIntoImageConverter : MarkupConverter
	{
		protected override IValueConverter InitConverterInstance()
		{
			return new CaptureFremeworkElementIntoImageConverter();
		}

		protected override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
			{
				return null;
			}

			// The cast throws InvalidCastException for any value that is not a FrameworkElement;
			// only null returns null.
			var fe = (FrameworkElement)value;

			var image = Convert(fe);

			return image;
		}

		protected override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		public static Image Convert(FrameworkElement fe)
		{
			ImageSource imageSource = null;

			var image = fe as Image;

			if (image != null)
			{
				if (image.Source == null)
				{
					/// If there is nothing to catpure, do nothing.
					return null;
				}

				imageSource = image.Source;
			}
			else
			{
				imageSource = fe.CaptureScreen();
			}

			// ActualWidth and ActualHeight are 0 until the element has been laid out, so an
			// unrendered element yields a 0 × 0 image.
			var newImage = new Image()
			{
				Source = imageSource,
				Width = fe.ActualWidth,
				Height = fe.ActualHeight
			};

			return newImage;
		}
	}
}
