using System.Globalization;
using System.Windows;

namespace Connecter.Controls
{
    /// <summary>
    /// Text box for a double within MinValue..MaxValue, filtering keystrokes and pushing the text
    /// into Value on focus loss or, optionally, on each text change.
    /// </summary>
    public class DoubleInputTextBox : SelectTextOnFocusTextBox
    {
        public static readonly DependencyProperty   MinValueProperty = DependencyProperty.Register("MinValue", typeof(double), typeof(DoubleInputTextBox), new FrameworkPropertyMetadata(double.NegativeInfinity));
        public static readonly DependencyProperty   MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double), typeof(DoubleInputTextBox), new FrameworkPropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty   ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(DoubleInputTextBox), new PropertyMetadata(0.0, OnValueChanged));
        public static readonly DependencyProperty   UpdateValueOnTextChangeProperty = DependencyProperty.Register("UpdateValueOnTextChange", typeof(bool), typeof(DoubleInputTextBox), new PropertyMetadata(false));
        public static readonly DependencyProperty   DefaultValueProperty = DependencyProperty.Register("DefaultValue", typeof(double), typeof(DoubleInputTextBox), new PropertyMetadata(0.0));
        public double   MinValue
        {
            get { return (double) GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public double   MaxValue
        {
            get { return (double) GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DoubleInputTextBox) d).OnValueChanged((double) e.NewValue);
        }

        private void OnValueChanged(double newValue)
        {
            // The guard stops the text update from feeding back into Value through OnTextChanged.
            mValueChangeGuard.GuardAndActivate(() => UpdateTextFromValue(newValue));
        }

        public double   Value
        {
            get { return (double) GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public bool     UpdateValueOnTextChange
        {
            get { return (bool) GetValue(UpdateValueOnTextChangeProperty); }
            set { SetValue(UpdateValueOnTextChangeProperty, value); }
        }

        public double   DefaultValue
        {
            get { return (double) GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        private readonly EventCascadeGuard  mValueChangeGuard = new EventCascadeGuard();

        public DoubleInputTextBox()
        {
            Loaded += OnLoadedEventHandler;
        }

        public void Add(double delta)
        {
            if (Text.IsNotNullOrEmpty())
            {
                // Parses and writes with the invariant culture, as text set from Value does. A lone
                // minus sign, typed on the way to a negative number, is left as it is.
                var d = 0.0;

                if (double.TryParse(Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d))
                    Text = (d + delta).ToInvariantCultureString();
            }
        }

        /// <summary>
        /// Returns the text with the selection removed, clamping a selection that runs past the
        /// end; returns true with null text when the selection starts at or past the end.
        /// </summary>
        private bool TreatSelectedText(out string text)
        {
            text = null;

            if (SelectionLength > 0)
            {
                var fieldLength = Text.Length;

                if (SelectionStart < fieldLength)
                {
                    if ((SelectionStart + SelectionLength) >= fieldLength)
                    {
                        SelectionLength = fieldLength - SelectionStart;
                    }

                    text = Text.Remove(SelectionStart, SelectionLength);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// A candidate is accepted only if it parses and lies at or below MaxValue. Values under
        /// MinValue are allowed here so that, with MinValue 10, "1" can be typed on the way to
        /// "15"; MinValue is checked when the text goes into Value.
        /// </summary>
        private bool ValidateText(string text)
        {
            // reject a lone decimal point
            if (string.Equals(text, "."))
                return false;

            // accept a lone minus sign when negatives are allowed
            if (string.Equals(text, "-"))
                return MinValue < 0;

            // accept intermediary values!
            if (text.EndsWith(".") && text.Count('.') == 1)
                return true;

            // filter double
            var value = 0.0;

            return double.TryParse(text, out value) && value <= MaxValue;
        }

        private void UpdateTextFromValue(double newValue)
        {
            Text = newValue.ToInvariantCultureString();
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnKeyDown(e);
            TextConfirmationWithKeyFunction.Execute(this, e);
        }

        protected override void OnPreviewTextInput(System.Windows.Input.TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);

            // prepare text for validation
            string text;

            // Caret past the end: the current text is validated as is, ignoring the typed text.
            if (Text.Length < CaretIndex)
                text = Text;
            else
            {
                string clone;

                if (TreatSelectedText(out clone))
                    text = clone.Insert(SelectionStart, e.Text);
                else
                    text = Text.Insert(CaretIndex, e.Text);
            }

            // validate input
            e.Handled = !ValidateText(text);
        }

        protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            if (!UpdateValueOnTextChange)
                return;

            // Text that fails to parse, such as "12.", leaves Value unchanged, and so does text under
            // MinValue, which may be typed on the way to a value in range.
            mValueChangeGuard.GuardAndActivate(
                () =>
                {
                    var d = 0.0;

                    if (double.TryParse(Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d) && MinValue <= d)
                        Value = d;

                });
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);

            // do nothing when value is already updated on each text change!
            if (UpdateValueOnTextChange)
                return;

            // update the value manually when focus changes
            mValueChangeGuard.GuardAndActivate(
                () =>
                {
                    // An emptied box shows the current Value again rather than clearing it.
                    if (Text.IsNullOrEmpty())
                    {
                        UpdateTextFromValue(Value);
                    }
                    else
                    {
                        // try update value when there's text
                        var d = 0.0;

                        if (double.TryParse(Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d))
                        {
                            // Text under MinValue shows the current Value again.
                            if (MinValue <= d)
                                Value = d;
                            else
                                UpdateTextFromValue(Value);
                        }
                    }
                    
                });
        }

        ///<summary>Handle the Loaded event to initialize the text with the default value.</summary>
        private void OnLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            Loaded -= OnLoadedEventHandler;

            if (Text.IsNullOrEmpty())
                Text = DefaultValue.ToInvariantCultureString();
        }
    }
}
