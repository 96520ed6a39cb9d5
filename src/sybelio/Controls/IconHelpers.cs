/*
 * Attached properties that let any DependencyObject carry an icon's shape, width, height and three
 * brushes, named for the normal, over and pressed states. Each property is registered through
 * RegisterAttached with no metadata, so an element that never sets one reads the type default:
 * null for the Geometry and the Brushes, 0.0 for the doubles. Every property has a static Get and
 * Set pair whose names repeat the registered name, which the WPF XAML parser needs to accept
 * attached syntax such as IconHelpers.IconGeometry on an element.
 */
using System.Windows;
using System.Windows.Media;

namespace sybelio.Controls
{
    public static class IconHelpers
    {

        /// <summary>
        /// No validation callback is given, so any Geometry, including null, is stored as is.
        /// </summary>
        public static readonly DependencyProperty IconGeometryProperty =
            DependencyProperty.RegisterAttached("IconGeometry", typeof(Geometry),
            typeof(IconHelpers));

        public static Geometry GetIconGeometry(DependencyObject obj)
        {
            // GetValue returns null when the property is unset, and casting null to Geometry
            // succeeds, so callers must handle a missing icon.
            return (Geometry)obj.GetValue(IconGeometryProperty);
        }

        public static void SetIconGeometry(DependencyObject obj, Geometry value)
        {
            obj.SetValue(IconGeometryProperty, value);
        }


        /// <summary>
        /// With no metadata the default is 0.0, and any double, including negative values and NaN,
        /// is accepted.
        /// </summary>
        public static readonly DependencyProperty IconWidthProperty =
            DependencyProperty.RegisterAttached("IconWidth", typeof(double),
            typeof(IconHelpers));

        public static double GetIconWidth(DependencyObject obj)
        {
            // The unboxing cast cannot fail because the property type is double, so the stored
            // value is always a boxed double.
            return (double)obj.GetValue(IconWidthProperty);
        }

        public static void SetIconWidth(DependencyObject obj, double value)
        {
            obj.SetValue(IconWidthProperty, value);
        }


        public static readonly DependencyProperty IconHeightProperty =
            DependencyProperty.RegisterAttached("IconHeight", typeof(double),
            typeof(IconHelpers));

        public static double GetIconHeight(DependencyObject obj)
        {
            return (double)obj.GetValue(IconHeightProperty);
        }

        public static void SetIconHeight(DependencyObject obj, double value)
        {
            obj.SetValue(IconHeightProperty, value);
        }


        /// <summary>
        /// The three brush properties are independent; setting one does not fill in the others, and
        /// each stays null until set.
        /// </summary>
        public static readonly DependencyProperty IconNormalBrushProperty =
            DependencyProperty.RegisterAttached("IconNormalBrush", typeof(Brush),
            typeof(IconHelpers));

        public static Brush GetIconNormalBrush(DependencyObject obj)
        {
            return (Brush)obj.GetValue(IconNormalBrushProperty);
        }

        public static void SetIconNormalBrush(DependencyObject obj, Brush value)
        {
            obj.SetValue(IconNormalBrushProperty, value);
        }


        public static readonly DependencyProperty IconOverBrushProperty =
            DependencyProperty.RegisterAttached("IconOverBrush", typeof(Brush),
            typeof(IconHelpers));

        public static Brush GetIconOverBrush(DependencyObject obj)
        {
            return (Brush)obj.GetValue(IconOverBrushProperty);
        }

        public static void SetIconOverBrush(DependencyObject obj, Brush value)
        {
            obj.SetValue(IconOverBrushProperty, value);
        }


        public static readonly DependencyProperty IconPressedBrushProperty =
            DependencyProperty.RegisterAttached("IconPressedBrush", typeof(Brush),
            typeof(IconHelpers));

        public static Brush GetIconPressedBrush(DependencyObject obj)
        {
            return (Brush)obj.GetValue(IconPressedBrushProperty);
        }

        public static void SetIconPressedBrush(DependencyObject obj, Brush value)
        {
            obj.SetValue(IconPressedBrushProperty, value);
        }
    }
}
