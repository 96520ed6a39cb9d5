/*
 * Declares attached properties that let any WPF element carry icon settings: a geometry, its size,
 * stretch, margins, offsets, rotation angles, and one brush for each visual state (normal, over,
 * pressed, checked and disabled). The class only stores values and registers no change callbacks.
 * Whatever reads these values, such as a style or template bound to them, decides how the icon is
 * drawn. Each property has a static Get and Set pair, which XAML needs in order to resolve the
 * attached syntax IconHelpers.Name on an element.
 */
namespace Connecter.Controls
{
   using System.Windows;
   using System.Windows.Media;

   /// <summary>
   /// The class is static and holds no instance state; every value lives on the DependencyObject it
   /// is set on.
   /// </summary>
   public static class IconHelpers
   {
      #region Icon dependency properties

      /// <summary>
      /// No metadata is given, so an element without a geometry reads null, and consumers must cope
      /// with an absent icon.
      /// </summary>
      public static readonly DependencyProperty IconGeometryProperty =
         DependencyProperty.RegisterAttached("IconGeometry", typeof (Geometry), typeof (IconHelpers));

      /// <summary>
      /// Defaults to double.NaN rather than 0, so reading code can tell an unset width from an
      /// explicit zero. For example, GetIconWidth on a fresh element returns NaN. Test it with
      /// double.IsNaN, not ==, because NaN never equals itself.
      /// </summary>
      public static readonly DependencyProperty IconWidthProperty =
         DependencyProperty.RegisterAttached( 
            "IconWidth", typeof (double), typeof (IconHelpers), new PropertyMetadata(double.NaN));

      /// <summary>
      /// Uses the same NaN default as IconWidth, and the same rule for testing it.
      /// </summary>
      public static readonly DependencyProperty IconHeightProperty =
         DependencyProperty.RegisterAttached( 
            "IconHeight", typeof (double), typeof (IconHelpers), new PropertyMetadata(double.NaN));

      /// <summary>
      /// The brush properties from here through IconDisabledBrush all default to null, because
      /// reference-typed attached properties registered without metadata do. A style has to supply
      /// each state's brush, or readers get null.
      /// </summary>
      public static readonly DependencyProperty IconNormalBrushProperty =
         DependencyProperty.RegisterAttached("IconNormalBrush", typeof (Brush), typeof (IconHelpers));

      public static readonly DependencyProperty IconBrushProperty =
         DependencyProperty.RegisterAttached("IconBrush", typeof (Brush), typeof (IconHelpers));
      
      public static readonly DependencyProperty IconBackgroundBrushProperty =
         DependencyProperty.RegisterAttached("IconBackgroundBrush", typeof (Brush), typeof (IconHelpers));

      public static readonly DependencyProperty IconOverBrushProperty =
         DependencyProperty.RegisterAttached("IconOverBrush", typeof (Brush), typeof (IconHelpers));

      public static readonly DependencyProperty IconPressedBrushProperty =
         DependencyProperty.RegisterAttached("IconPressedBrush", typeof (Brush), typeof (IconHelpers));

      public static readonly DependencyProperty IconCheckedNormalBrushProperty =
         DependencyProperty.RegisterAttached("IconCheckedNormalBrush", typeof (Brush), typeof (IconHelpers));

      public static readonly DependencyProperty IconCheckedOverBrushProperty =
         DependencyProperty.RegisterAttached("IconCheckedOverBrush", typeof (Brush), typeof (IconHelpers));

      public static readonly DependencyProperty IconDisabledBrushProperty =
         DependencyProperty.RegisterAttached("IconDisabledBrush", typeof (Brush), typeof (IconHelpers));

      /// <summary>
      /// The getter's unboxing cast relies on WPF refusing values of any other type in SetValue;
      /// when the property is unset it reads false.
      /// </summary>
      public static readonly DependencyProperty UseStrokeProperty =
         DependencyProperty.RegisterAttached( 
            "UseStroke", typeof (bool), typeof (IconHelpers), new PropertyMetadata(false));

      /// <summary>
      /// Registered without metadata, so the default is 0.0 from the double type, and the unboxing
      /// cast in GetOffsetLeft never meets null; the same holds for OffsetTop below.
      /// </summary>
      public static readonly DependencyProperty OffsetLeftProperty =
         DependencyProperty.RegisterAttached("OffsetLeft", typeof(double), typeof (IconHelpers));

      public static readonly DependencyProperty OffsetTopProperty =
         DependencyProperty.RegisterAttached("OffsetTop", typeof (double), typeof (IconHelpers));

      /// <summary>
      /// Defaults to a zero Thickness on all four sides.
      /// </summary>
      public static readonly DependencyProperty IconInBorderMarginProperty =
         DependencyProperty.RegisterAttached(
            "IconInBorderMargin", typeof (Thickness), typeof (IconHelpers), new PropertyMetadata(new Thickness(0)));

      /// <summary>
      /// Defaults to Stretch.Uniform, which in WPF scales content to fit while keeping its aspect
      /// ratio.
      /// </summary>
      public static readonly DependencyProperty IconStretchProperty =
         DependencyProperty.RegisterAttached( 
            "IconStretch", typeof(Stretch), typeof (IconHelpers), 
            new PropertyMetadata(Stretch.Uniform));

      public static readonly DependencyProperty IconRotationProperty =
         DependencyProperty.RegisterAttached("IconRotation", typeof (double), typeof (IconHelpers));

      /// <summary>
      /// This is a separate value from IconRotation; nothing here combines the two, and both
      /// default to 0.0.
      /// </summary>
      public static readonly DependencyProperty IconRotationWhenCheckedProperty =
         DependencyProperty.RegisterAttached(
            "IconRotationWhenChecked", typeof (double), typeof (IconHelpers));

      /// <summary>
      /// Defaults to a zero Thickness and is stored apart from IconInBorderMargin, so the two
      /// margins can be set independently.
      /// </summary>
      public static readonly DependencyProperty IconMarginProperty =
         DependencyProperty.RegisterAttached( 
            "IconMargin", typeof (Thickness), typeof (IconHelpers), new PropertyMetadata(new Thickness(0)));

      #endregion

      #region Accessors

      /// <summary>
      /// The accessor names must be exactly Get or Set plus the registered name for XAML to find
      /// them. Each accessor calls a method on obj, so passing a null obj throws
      /// NullReferenceException.
      /// </summary>
      public static Geometry GetIconGeometry(DependencyObject obj)
      {
         return (Geometry) obj.GetValue(IconGeometryProperty);
      }

      public static void SetIconGeometry(DependencyObject obj, Geometry value)
      {
         obj.SetValue(IconGeometryProperty, value);
      }

      public static double GetIconWidth(DependencyObject obj)
      {
         return (double) obj.GetValue(IconWidthProperty);
      }

      public static void SetIconWidth(DependencyObject obj, double value)
      {
         obj.SetValue(IconWidthProperty, value);
      }

      public static double GetIconHeight(DependencyObject obj)
      {
         return (double) obj.GetValue(IconHeightProperty);
      }

      public static void SetIconHeight(DependencyObject obj, double value)
      {
         obj.SetValue(IconHeightProperty, value);
      }

      /// <summary>
      /// Brush getters return null when no brush has been set on the element or applied by a style,
      /// so callers should check before using the result.
      /// </summary>
      public static Brush GetIconNormalBrush(DependencyObject obj)
      {
         return (Brush) obj.GetValue(IconNormalBrushProperty);
      }

      public static void SetIconNormalBrush(DependencyObject obj, Brush value)
      {
         obj.SetValue(IconNormalBrushProperty, value);
      }

      public static Brush GetIconBrush(DependencyObject obj)
      {
         return (Brush) obj.GetValue(IconBrushProperty);
      }

      public static void SetIconBrush(DependencyObject obj, Brush value)
      {
         obj.SetValue(IconBrushProperty, value);
      }

      public static Brush GetIconBackgroundBrush(DependencyObject obj)
      {
         return (Brush)obj.GetValue(IconBackgroundBrushProperty);
      }

      public static void SetIconBackgroundBrush(DependencyObject obj, Brush value)
      {
         obj.SetValue(IconBackgroundBrushProperty, value);
      }

      public static Brush GetIconOverBrush(DependencyObject obj)
      {
         return (Brush) obj.GetValue(IconOverBrushProperty);
      }

      public static void SetIconOverBrush(DependencyObject obj, Brush value)
      {
         obj.SetValue(IconOverBrushProperty, value);
      }

      public static Brush GetIconPressedBrush(DependencyObject obj)
      {
         return (Brush) obj.GetValue(IconPressedBrushProperty);
      }

      public static void SetIconPressedBrush(DependencyObject obj, Brush value)
      {
         obj.SetValue(IconPressedBrushProperty, value);
      }

      public static Brush GetIconCheckedNormalBrush(DependencyObject obj)
      {
         return (Brush) obj.GetValue(IconCheckedNormalBrushProperty);
      }

      public static void SetIconCheckedNormalBrush(DependencyObject obj, Brush value)
      {
         obj.SetValue(IconCheckedNormalBrushProperty, value);
      }

      public static Brush GetIconCheckedOverBrush(DependencyObject obj)
      {
         return (Brush) obj.GetValue(IconCheckedOverBrushProperty);
      }

      public static void SetIconCheckedOverBrush(DependencyObject obj, Brush value)
      {
         obj.SetValue(IconCheckedOverBrushProperty, value);
      }

      public static Brush GetIconDisabledBrush(DependencyObject obj)
      {
         return (Brush) obj.GetValue(IconDisabledBrushProperty);
      }

      public static void SetIconDisabledBrush(DependencyObject obj, Brush value)
      {
         obj.SetValue(IconDisabledBrushProperty, value);
      }

      /// <summary>
      /// Unboxes to false when the property was never set.
      /// </summary>
      public static bool GetUseStroke(DependencyObject obj)
      {
         return (bool) obj.GetValue(UseStrokeProperty);
      }

      public static void SetUseStroke(DependencyObject obj, bool value)
      {
         obj.SetValue(UseStrokeProperty, value);
      }

      public static double GetOffsetLeft(DependencyObject obj)
      {
         return (double)obj.GetValue(OffsetLeftProperty);
      }

      public static void SetOffsetLeft(DependencyObject obj, double value)
      {
         obj.SetValue(OffsetLeftProperty, value);
      }
      
      public static double GetOffsetTop(DependencyObject obj)
      {
         return (double)obj.GetValue(OffsetTopProperty);
      }

      public static void SetOffsetTop(DependencyObject obj, double value)
      {
         obj.SetValue(OffsetTopProperty, value);
      }

      public static Thickness GetIconInBorderMargin(DependencyObject obj)
      {
         return (Thickness) obj.GetValue(IconInBorderMarginProperty);
      }

      public static void SetIconInBorderMargin(DependencyObject obj, Thickness value)
      {
         obj.SetValue(IconInBorderMarginProperty, value);
      }

      public static Stretch GetIconStretch(DependencyObject obj)
      {
         return (Stretch) obj.GetValue(IconStretchProperty);
      }

      public static void SetIconStretch(DependencyObject obj, Stretch value)
      {
         obj.SetValue(IconStretchProperty, value);
      }   
   
      /// <summary>
      /// Reads 0.0 when unset, since no default was registered.
      /// </summary>
      public static double GetIconRotation(DependencyObject obj)
      {
         return (double) obj.GetValue(IconRotationProperty);
      }

      public static void SetIconRotation(DependencyObject obj, double value)
      {
         obj.SetValue(IconRotationProperty, value);
      }

      public static double GetIconRotationWhenChecked(DependencyObject obj)
      {
         return (double) obj.GetValue(IconRotationWhenCheckedProperty);
      }

      public static void SetIconRotationWhenChecked(DependencyObject obj, double value)
      {
         obj.SetValue(IconRotationWhenCheckedProperty, value);
      }

      public static Thickness GetIconMargin(DependencyObject obj)
      {
         return (Thickness) obj.GetValue(IconMarginProperty);
      }

      public static void SetIconMargin(DependencyObject obj, Thickness value)
      {
         obj.SetValue(IconMarginProperty, value);
      }
   #endregion
   }
}
