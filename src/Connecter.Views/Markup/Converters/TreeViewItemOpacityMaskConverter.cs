/*
 * Builds an opacity-mask drawing for a bound TreeViewItem. An opaque black rectangle covers all
 * but the rightmost 28 units, and a black-to-transparent fade covers those last 28, so the item's
 * content fades out at its right edge. The two brushes are created once in the static constructor,
 * frozen, and shared by all instances. The file also adds the extension GetDepth, which counts
 * TreeViewItem ancestors by walking the visual tree. The margin converters use it for indentation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using sybelio;

namespace Connecter.Markup.Converters
{
	public class TreeViewItemOpacityMaskConverter : System.Windows.Data.IValueConverter
	{
		private static System.Windows.Media.SolidColorBrush mBlackBrush;

		private static System.Windows.Media.LinearGradientBrush mBlackToTransparentGradientBrush;

		public double Length
		{
			get;
			set;
		}

		static TreeViewItemOpacityMaskConverter()
		{
			{
				mBlackBrush = new SolidColorBrush(Colors.Black);
				// Frozen Freezables are read-only and usable from any thread, which lets these
				// static brushes be shared by every conversion.
				mBlackBrush.Freeze();
			}

			{
				mBlackToTransparentGradientBrush = new LinearGradientBrush();

				// Start and end lie on the vertical middle of the relative bounding box, so the
				// gradient runs left to right: opaque at the left and transparent at the right.
				mBlackToTransparentGradientBrush.StartPoint = new Point(0, 0.5);
				mBlackToTransparentGradientBrush.EndPoint = new Point(1, 0.5);

				mBlackToTransparentGradientBrush.GradientStops.Add(new GradientStop(Colors.Black, 0));
				mBlackToTransparentGradientBrush.GradientStops.Add(new GradientStop(Colors.Transparent, 1));

				mBlackToTransparentGradientBrush.Freeze();
			}
		}

		#region IValueConverter Members

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var item = value as TreeViewItem;

			if (item == null)
			{
				// Invalid or zero-size input still returns a DrawingGroup, so the caller never
				// receives null.
				return new DrawingGroup();
			}

			if (item.ActualWidth.IsZero() || item.ActualHeight.IsZero())
			{
				return new DrawingGroup();
			}

			var markerWidth = 28;

			var blackRect = new System.Windows.Media.GeometryDrawing();

			{
				// For an item narrower than 28 pixels this width is held at zero, because Rect
				// throws for a negative size.
				Rect drawingRect = new Rect(new Point(0, 0), new Size(Math.Max(0, item.ActualWidth - markerWidth), item.ActualHeight));

				blackRect.Geometry = new RectangleGeometry() { Rect = drawingRect };
				blackRect.Brush = mBlackBrush;

				blackRect.Freeze();
			}

			var fadeRect = new System.Windows.Media.GeometryDrawing();

			{
				// For width 100 the fade spans x 72 to 100. For an item narrower than 28 the x is
				// negative, for example -8 at width 20, so the fade begins left of the item.
				Rect drawingRect = new Rect(new Point(item.ActualWidth - markerWidth, 0), new Size(markerWidth, item.ActualHeight));

				fadeRect.Geometry = new RectangleGeometry() { Rect = drawingRect };
				fadeRect.Brush = mBlackToTransparentGradientBrush;

				fadeRect.Freeze();
			}

			var group = new DrawingGroup();

			group.Children.Add(blackRect);
			group.Children.Add(fadeRect);

			// Freezing the group after both children are added makes the whole mask read-only and
			// shareable like its brushes.
			group.Freeze();

			return group;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion IValueConverter Members
	}

	public static class TreeViewItemExtensions
	{
		/// <summary>
		/// http://blog.lab49.com/archives/2711
		/// </summary>
		public static int GetDepth(this TreeViewItem item)
		{
			TreeViewItem parent;

			while ((parent = GetParent(item)) != null)
			{
				return GetDepth(parent) + 1;
			}

			return 0;
		}

		private static TreeViewItem GetParent(TreeViewItem item)
		{
			var parent = VisualTreeHelper.GetParent(item);

			// Skips non-tree visuals such as presenters until a TreeViewItem or TreeView is
			// reached, so the item must sit inside a TreeView's visual tree.
			while (!(parent is TreeViewItem || parent is TreeView))
			{
				parent = VisualTreeHelper.GetParent(parent);
			}

			// A TreeView parent yields null here, which ends the depth recursion.
			return parent as TreeViewItem;
		}
	}
}
