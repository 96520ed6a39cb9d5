/*
 * Keeps one color in sync across four views of it: the SelectedColor property, the byte channels
 * R, G, B and A, a hue slider with a saturation/value canvas, and an alpha slider. A change on any
 * side flows to the others: channel writes rebuild SelectedColor, and a new SelectedColor rewrites
 * the channels, moves both sliders and the canvas marker, then raises SelectedColorChanged. Mouse
 * input on the canvas and slider moves compute a new color from HSV values and store it in
 * SelectedColor. Three EventCascadeGuard objects pair each writing path with its opposite, so a
 * write does not feed straight back into the code that made it. Template parts are looked up in
 * OnApplyTemplate, and every method that needs one returns early while it is missing.
 */
using System;
using System.Collections.Immutable;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Connecter.Media;

namespace Connecter.Controls
{
    /// <summary>
    /// Each part is optional: GetTemplateChild results are cast with "as", so a missing or wrongly
    /// typed part leaves its field null and the matching feature does nothing.
    /// </summary>
    [TemplatePart(Name = PART_ColorShadingCanvas, Type = typeof(Canvas))]
    [TemplatePart(Name = PART_ColorShadeSelector, Type = typeof(Canvas))]
    [TemplatePart(Name = PART_SpectrumSlider, Type = typeof(ColorSpectrumSlider))]
    [TemplatePart(Name = PART_AlphaSlider, Type = typeof(Slider))]
    internal class ColorPicker : Control
    {
        public static readonly DependencyProperty RProperty;

        public static readonly DependencyProperty GProperty;

        public static readonly DependencyProperty BProperty;

        public static readonly DependencyProperty AProperty;

        public static readonly DependencyProperty TitleProperty;

        public static readonly DependencyProperty SelectedColorProperty;

        public static readonly DependencyProperty UseAlphaChannelProperty;

        public static readonly RoutedEvent SelectedColorChangedEvent;

        static ColorPicker()
        {
            // Changing any channel rebuilds SelectedColor from all four. A defaults to 255, so a
            // color built only from R, G and B writes is fully opaque unless A was set.
            RProperty = DependencyProperty.Register(nameof(R), typeof(byte), typeof(ColorPicker), new UIPropertyMetadata((byte)0, OnRChanged));
            GProperty = DependencyProperty.Register(nameof(G), typeof(byte), typeof(ColorPicker), new UIPropertyMetadata((byte)0, OnGChanged));
            BProperty = DependencyProperty.Register(nameof(B), typeof(byte), typeof(ColorPicker), new UIPropertyMetadata((byte)0, OnBChanged));
            AProperty = DependencyProperty.Register(nameof(A), typeof(byte), typeof(ColorPicker), new UIPropertyMetadata((byte)255, OnAChanged));

            TitleProperty = DependencyProperty.Register(
                nameof(Title),
                typeof(string),
                typeof(ColorPicker),
                new PropertyMetadata("Select color"));

            // The default is null, meaning no color is chosen yet. Every sync method returns early
            // on null, so clearing the color leaves the channels, sliders and marker where they
            // were.
            SelectedColorProperty = DependencyProperty.Register(
                "SelectedColor",
                typeof(Color?),typeof(ColorPicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

            UseAlphaChannelProperty = DependencyProperty.Register(
                nameof(UseAlphaChannel),
                typeof(bool),
                typeof(ColorPicker),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

            // The event bubbles, so a parent element can handle color changes from any picker
            // inside it.
            SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
                nameof(SelectedColorChanged),
                RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<Color?>),
                typeof(ColorPicker));

            // Points the default style lookup at this type, so the control's template comes from a
            // style keyed by ColorPicker.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(typeof(ColorPicker)));
        }

        /// <summary>
        /// The red color channel value (0 - 255).
        /// </summary>
        public byte R
        {
            get { return (byte)GetValue(RProperty); }
            set { SetValue(RProperty, value); }
        }

        /// <summary>
        /// The green color channel value (0 - 255).
        /// </summary>
        public byte G
        {
            get { return (byte)GetValue(GProperty); }
            set { SetValue(GProperty, value); }
        }

        /// <summary>
        /// The blue color channel value (0 - 255).
        /// </summary>
        public byte B
        {
            get { return (byte)GetValue(BProperty); }
            set { SetValue(BProperty, value); }
        }

        /// <summary>
        /// The alpha (transparency) channel value (0 - 255).
        /// </summary>
        public byte A
        {
            get { return (byte)GetValue(AProperty); }
            set { SetValue(AProperty, value); }
        }

        /// <summary>
        /// The title.
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// The selected color.
        /// </summary>
        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        /// <summary>
        /// Occurs when the selected color changed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating if the color has an alpha channel.
        /// </summary>
        public bool UseAlphaChannel
        {
            get { return (bool)GetValue(UseAlphaChannelProperty); }
            set { SetValue(UseAlphaChannelProperty, value); }
        }

        private const string PART_ColorShadingCanvas = "PART_ColorShadingCanvas";
        private const string PART_ColorShadeSelector = "PART_ColorShadeSelector";
        private const string PART_SpectrumSlider = "PART_SpectrumSlider";
        private const string PART_AlphaSlider = "PART_AlphaSlider";

        /// <summary>
        /// Template parts found by OnApplyTemplate, or null when the template lacks them.
        /// </summary>
        private Canvas mColorShadingCanvas;
        private Canvas mColorShadeSelector;
        private ColorSpectrumSlider mSpectrumSlider;
        private Slider mAlphaSlider;
        /// <summary>
        /// One transform instance is kept for the picker's lifetime and reattached to each new
        /// selector part, so marker moves made before a template change are not lost.
        /// </summary>
        private TranslateTransform mColorShadeSelectorTransform = new TranslateTransform();
        /// <summary>
        /// Marker position as fractions of the canvas (0 to 1 on each axis), or null before any
        /// color or click has set it. Resizing and hue changes reuse it to keep the marker in place
        /// and to recompute the color.
        /// </summary>
        private Point? mCurrentColorPosition;

        private static void OnRChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var colorPciker = obj as ColorPicker;
            if (colorPciker != null)
            {
                colorPciker.OnRChanged((byte)e.OldValue, (byte)e.NewValue);
            }
        }

        /// <summary>
        /// The old and new values are not used; any channel change rebuilds the whole color.
        /// </summary>
        private void OnRChanged(byte oldValue, byte newValue)
        {
            UpdateSelectedColor();
        }

        private static void OnGChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var colorPciker = obj as ColorPicker;
            if (colorPciker != null)
            {
                colorPciker.OnGChanged((byte)e.OldValue, (byte)e.NewValue);
            }
        }

        private void OnGChanged(byte oldValue, byte newValue)
        {
            UpdateSelectedColor();
        }

        private static void OnBChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var colorPciker = obj as ColorPicker;
            if (colorPciker != null)
            {
                colorPciker.OnBChanged((byte)e.OldValue, (byte)e.NewValue);
            }
        }

        private void OnBChanged(byte oldValue, byte newValue)
        {
            UpdateSelectedColor();
        }

        private static void OnAChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var picker = obj as ColorPicker;
            if (picker != null)
            {
                picker.OnAChanged((byte)e.OldValue, (byte)e.NewValue);
            }
        }

        private void OnAChanged(byte oldValue, byte newValue)
        {
            UpdateSelectedColor();
        }

        private static void OnSelectedColorChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var colorPicker = obj as ColorPicker;
            if (colorPicker != null)
            {
                colorPicker.OnSelectedColorChanged((Color?)e.OldValue, (Color?)e.NewValue);
            }
        }

        /// <summary>
        /// Sync order is channels, then alpha slider, then hue slider and marker. The event is
        /// raised last, so handlers see every part already showing the new color.
        /// </summary>
        private void OnSelectedColorChanged(Color? oldValue, Color? newValue)
        {
            UpdateRGBValues(newValue);
            UpdateAlphaSliderValue(newValue);
            UpdateColorShadeSelectorPosition(newValue);

            var eventArgs = new RoutedPropertyChangedEventArgs<Color?>(oldValue, newValue)
            {
                RoutedEvent = SelectedColorChangedEvent
            };
            RaiseEvent(eventArgs);
        }

        /// <inheritdoc />
        public override void OnApplyTemplate()
        {
            // Handlers are removed from the previous template's parts before the new ones are
            // looked up, so applying a template again does not leave the old canvas or slider
            // driving this picker.
            base.OnApplyTemplate();

            if (mColorShadingCanvas != null)
            {
                mColorShadingCanvas.MouseLeftButtonDown -= OnColorShadingCanvasMouseLeftButtonDownEventHandler;
                mColorShadingCanvas.MouseLeftButtonUp -= OnColorShadingCanvasMouseLeftButtonUpEventHandler;
                mColorShadingCanvas.MouseMove -= OnColorShadingCanvasMouseMoveEventHandler;
                mColorShadingCanvas.SizeChanged -= OnColorShadingCanvasSizeChangedEventHandler;
            }
            mColorShadingCanvas = GetTemplateChild(PART_ColorShadingCanvas) as Canvas;
            if (mColorShadingCanvas != null)
            {
                mColorShadingCanvas.MouseLeftButtonDown += OnColorShadingCanvasMouseLeftButtonDownEventHandler;
                mColorShadingCanvas.MouseLeftButtonUp += OnColorShadingCanvasMouseLeftButtonUpEventHandler;
                mColorShadingCanvas.MouseMove += OnColorShadingCanvasMouseMoveEventHandler;
                mColorShadingCanvas.SizeChanged += OnColorShadingCanvasSizeChangedEventHandler;
            }
            mColorShadeSelector = GetTemplateChild(PART_ColorShadeSelector) as Canvas;
            if (mColorShadeSelector != null)
            {
                mColorShadeSelector.RenderTransform = mColorShadeSelectorTransform;
            }

            if (mSpectrumSlider != null)
            {
                mSpectrumSlider.ValueChanged -= OnSpectrumSliderValueChangedEventHandler;
            }
            mSpectrumSlider = GetTemplateChild(PART_SpectrumSlider) as ColorSpectrumSlider;
            if (mSpectrumSlider != null)
            {
                mSpectrumSlider.ValueChanged += OnSpectrumSliderValueChangedEventHandler;
            }

            mAlphaSlider = GetTemplateChild(PART_AlphaSlider) as Slider;
            if (mAlphaSlider != null)
            {
                mAlphaSlider.ValueChanged += OnAlphaSliderValueChangedEventHandler;
            }

            // A color set before the template was applied had no parts to update, so the parts are
            // brought up to date with the current color here.
            UpdateRGBValues(SelectedColor);
            UpdateAlphaSliderValue(SelectedColor);
            UpdateColorShadeSelectorPosition(SelectedColor);
        }

        /// <summary>
        /// Shared by UpdateSelectedColor (Guard) and UpdateRGBValues (ActivateFor). Writing the
        /// channels from a new SelectedColor triggers OnXChanged for each channel, and those calls
        /// reach this guard while it is active.
        /// </summary>
        private EventCascadeGuard mUpdateSelectedColorGuard = new EventCascadeGuard();

        private void UpdateSelectedColor()
        {
            mUpdateSelectedColorGuard.Guard(() =>
            {
                // Channel order in FromArgb is alpha first, then red, green and blue.
                SelectedColor = Color.FromArgb(A, R, G, B);
            });
        }

        private void UpdateRGBValues(Color? color)
        {
            // A null color leaves the channel values unchanged.
            if (!color.HasValue || color == null)
            {
                return;
            }
            // The four channel writes each fire a change callback that leads to
            // UpdateSelectedColor. They run inside ActivateFor on the guard that
            // UpdateSelectedColor checks, so the color being applied is not rebuilt one channel at
            // a time.
            mUpdateSelectedColorGuard.ActivateFor(() =>
            {
                A = color.Value.A;
                R = color.Value.R;
                G = color.Value.G;
                B = color.Value.B;
            });
        }

        /// <summary>
        /// Takes a point in canvas pixels. calculateColor is false when only the layout changed
        /// (resize), so the marker moves but the color stays.
        /// </summary>
        private void UpdateColorShadeSelectorPositionAndCalculateColor(Point p, bool calculateColor)
        {
            if (mColorShadingCanvas == null || mColorShadeSelector == null)
            {
                return;
            }
            // The point is clamped to the canvas so a drag outside it, still received through
            // mouse capture, pins to the edge. Example: canvas 200x100, mouse at (-20, 50) gives p
            // = (0, 50).
            if (p.Y < 0d)
            {
                p.Y = 0d;
            }
            if (p.X < 0d)
            {
                p.X = 0d;
            }
            if (p.X > mColorShadingCanvas.ActualWidth)
            {
                p.X = mColorShadingCanvas.ActualWidth;
            }
            if (p.Y > mColorShadingCanvas.ActualHeight)
            {
                p.Y = mColorShadingCanvas.ActualHeight;
            }
            // The marker is centered on the point by half its own size. With a 10x10 selector, p =
            // (0, 50) gives a translation of (-5, 45).
            mColorShadeSelectorTransform.X = p.X - (mColorShadeSelector.Width / 2d);
            mColorShadeSelectorTransform.Y = p.Y - (mColorShadeSelector.Height / 2d);
            // Stored as fractions of ActualWidth and ActualHeight: (0, 50) on a 200x100 canvas
            // becomes (0, 0.5). CalculateColor reads these fractions as saturation and one minus
            // value.
            p.X = p.X / mColorShadingCanvas.ActualWidth;
            p.Y = p.Y / mColorShadingCanvas.ActualHeight;
            mCurrentColorPosition = p;
            if (calculateColor)
            {
                CalculateColor(p);
            }
        }

        /// <summary>
        /// The alpha guard pairs UpdateAlphaSliderValue (Guard) with the alpha slider handler
        /// (ActivateFor). The spectrum guard pairs UpdateColorShadeSelectorPosition (Guard) with
        /// CalculateColor (ActivateFor).
        /// </summary>
        private EventCascadeGuard mUpdateAlphaSliderValueGuard = new EventCascadeGuard();

        private EventCascadeGuard mUpdateSpectrumSliderValueGuard = new EventCascadeGuard();

        private void UpdateAlphaSliderValue(Color? color)
        {
            if (mAlphaSlider == null || !color.HasValue || color == null)
            {
                return;
            }
            mUpdateAlphaSliderValueGuard.Guard(() =>
            {
                // The slider works in the float range from ColorSpaceConverter, not in bytes, so
                // the alpha byte is converted before it is assigned.
                mAlphaSlider.Value = ColorSpaceConverter.ToFloatColorValue(color.Value.A);
            });
        }

        private void UpdateColorShadeSelectorPosition(Color? color)
        {
            if (mSpectrumSlider == null || mColorShadingCanvas == null || !color.HasValue || color == null)
            {
                return;
            }
            // The position is cleared before the hue slider is moved, so a slider change handler
            // running during that write sees no position and does not compute a color.
            mCurrentColorPosition = null;
            // Hue comes only from R, G and B. Alpha is handled by the alpha slider.
            var hsv = ColorSpaceConverter.RgbToHsv(color.Value.R, color.Value.G, color.Value.B);
            mUpdateSpectrumSliderValueGuard.Guard(() =>
            {
                // The slider is inverted: slider value = 360 - hue, and CalculateColor reverses it
                // the same way. Hue 30 puts the slider at 330.
                mSpectrumSlider.Value = 360d - hsv.H;
            });
            var hsvPoint = new Point(hsv.S, 1d - hsv.V);
            mCurrentColorPosition = hsvPoint;
            // Saturation is the horizontal fraction and 1 - value is the vertical one. Example: S
            // 0.8, V 0.6 on a canvas with Width 200 and Height 100 gives (0.8, 0.4), so the
            // translation is 160 - 5 = 155 and 40 - 5 = 35. This path uses Width and Height and a
            // fixed offset of 5.
            mColorShadeSelectorTransform.X = (hsvPoint.X * mColorShadingCanvas.Width) - 5d;
            mColorShadeSelectorTransform.Y = (hsvPoint.Y * mColorShadingCanvas.Height) - 5d;
        }

        private void CalculateColor(Point positon)
        {
            if (mSpectrumSlider == null)
            {
                return;
            }
            // Example: slider at 120 and position (0.5, 0.25) give hue 240, saturation 0.5 and
            // value 0.75.
            var color = new HsvColor(360d - mSpectrumSlider.Value, positon.X, 1d - positon.Y);
            var currentColor = ColorSpaceConverter.HsvToRgb(color.H, color.S, color.V);
            // HSV carries no alpha, so the current A is kept on the new color.
            currentColor.A = A;
            // SelectedColor is assigned inside ActivateFor on the spectrum guard. The resulting
            // OnSelectedColorChanged then reaches UpdateColorShadeSelectorPosition, whose slider
            // write runs through Guard on that same guard.
            mUpdateSpectrumSliderValueGuard.ActivateFor(() =>
            {
                SelectedColor = currentColor;
            });
        }

        private void OnColorShadingCanvasMouseLeftButtonDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            if (mColorShadingCanvas == null)
            {
                return;
            }
            var p = (e.GetPosition(mColorShadingCanvas));
            UpdateColorShadeSelectorPositionAndCalculateColor(p, true);
            // Capturing the mouse keeps MouseMove and MouseLeftButtonUp coming to the canvas when
            // a drag leaves it. The clamp then holds the marker at the edge.
            mColorShadingCanvas.CaptureMouse();
            e.Handled = true;
        }

        private void OnColorShadingCanvasMouseLeftButtonUpEventHandler(object sender, MouseButtonEventArgs e)
        {
            if (mColorShadingCanvas == null)
            {
                return;
            }
            // Ends the capture taken on button down.
            mColorShadingCanvas.ReleaseMouseCapture();
        }

        private void OnColorShadingCanvasMouseMoveEventHandler(object sender, MouseEventArgs e)
        {
            // Moves with the button up are ignored, so only drags change the color.
            if (mColorShadingCanvas == null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            var p = e.GetPosition(mColorShadingCanvas);
            UpdateColorShadeSelectorPositionAndCalculateColor(p, true);
            Mouse.Synchronize();
        }

        private void OnColorShadingCanvasSizeChangedEventHandler(object sender, SizeChangedEventArgs e)
        {
            if (!mCurrentColorPosition.HasValue)
            {
                return;
            }
            // The stored fractions are scaled to the new size. Example: (0.8, 0.4) on a canvas
            // resized to 300x150 gives (240, 60).
            var p = new Point(mCurrentColorPosition.Value.X * e.NewSize.Width, mCurrentColorPosition.Value.Y * e.NewSize.Height);
            // Only the marker moves. The color is not recomputed, because resizing does not change
            // it.
            UpdateColorShadeSelectorPositionAndCalculateColor(p, false);
        }

        private void OnSpectrumSliderValueChangedEventHandler(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Moving the hue slider keeps the marker's saturation and value and swaps in the new
            // hue. With no marker position or no chosen color, nothing is computed.
            if (!mCurrentColorPosition.HasValue || !SelectedColor.HasValue)
            {
                return;
            }
            CalculateColor(mCurrentColorPosition.Value);
        }

        private void OnAlphaSliderValueChangedEventHandler(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // A write from UpdateAlphaSliderValue also fires this handler. Running inside
            // ActivateFor on the alpha guard pairs it with that method's Guard. Setting A then
            // rebuilds SelectedColor through OnAChanged.
            mUpdateAlphaSliderValueGuard.ActivateFor(() =>
            {
                A = ColorSpaceConverter.ToByteColorValue(mAlphaSlider.Value);
            });
        }
    }
}
