using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Connecter.Controls
{
    /// <summary>
    /// Hue slider of the <see cref="ColorPicker"/>: values run from 0 to 360 degrees over a
    /// background that shows the colour spectrum, the picker reading the hue as 360 minus the
    /// value.
    /// </summary>
    public class ColorSpectrumSlider : Slider
    {
        private static readonly DependencyPropertyKey SelectedColorPropertyKey =
            DependencyProperty.RegisterReadOnly("SelectedColor", typeof(Color), typeof(ColorSpectrumSlider), new PropertyMetadata(Colors.Red));

        public static readonly DependencyProperty SelectedColorProperty = SelectedColorPropertyKey.DependencyProperty;

        /// <summary>
        /// The pure colour of the hue at the current value, so the picker's template can paint
        /// its saturation/value area. Value 0 (the default) is hue 360, red.
        /// </summary>
        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
        }

        public ColorSpectrumSlider()
        {
            Minimum = 0d;
            Maximum = 360d;
            Background = CreateSpectrumBrush(Orientation);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == OrientationProperty)
            {
                Background = CreateSpectrumBrush(Orientation);
            }
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            SetValue(SelectedColorPropertyKey, HueToColor(360d - newValue));
        }

        /// <summary>
        /// Red at both ends, through magenta, blue, cyan, green and yellow: the hue at the value
        /// under each point, as the picker reads it (360 minus the value).
        /// </summary>
        private static Brush CreateSpectrumBrush(Orientation orientation)
        {
            var brush = new LinearGradientBrush
            {
                StartPoint = new Point(0, 0),
                EndPoint = orientation == Orientation.Vertical ? new Point(0, 1) : new Point(1, 0)
            };

            const int steps = 6;
            for (int i = 0; i <= steps; i++)
            {
                double offset = (double)i / steps;
                // A vertical slider's maximum is at the top, so offset 0 there is value 360.
                double value = orientation == Orientation.Vertical ? 360d * (1 - offset) : 360d * offset;
                brush.GradientStops.Add(new GradientStop(HueToColor(360d - value), offset));
            }

            brush.Freeze();
            return brush;
        }

        private static Color HueToColor(double hue)
        {
            hue = ((hue % 360d) + 360d) % 360d;
            double x = 1 - System.Math.Abs((hue / 60d) % 2 - 1);
            double r, g, b;
            if (hue < 60) { r = 1; g = x; b = 0; }
            else if (hue < 120) { r = x; g = 1; b = 0; }
            else if (hue < 180) { r = 0; g = 1; b = x; }
            else if (hue < 240) { r = 0; g = x; b = 1; }
            else if (hue < 300) { r = x; g = 0; b = 1; }
            else { r = 1; g = 0; b = x; }
            return Color.FromRgb((byte)(r * 255), (byte)(g * 255), (byte)(b * 255));
        }
    }
}
