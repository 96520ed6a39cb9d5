/*
 * Keeps a hexadecimal text in step with a nullable Color: setting Color rewrites Text, and Enter
 * or leaving the control turns the typed text back into Color. Typed characters are limited to hex
 * digits and a leading '#', and the total length is capped at the length of a full code, 6 or 8
 * digits plus an optional '#'. ShowSharpSign and UseAlphaChannel only change how the code is
 * shown; each change rewrites Text from Color, dropping any unconfirmed typing.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

namespace Connecter.Controls
{
    /// <summary>
    /// Passes every preview key press, after base handling, to TextConfirmationWithKeyFunction;
    /// HexadecimalColorTextBox and WebLinkTextBox both derive from it.
    /// </summary>
    internal class TextBoxWithEditConfirmation : TextBox
    {
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            TextConfirmationWithKeyFunction.Execute(this, e);
        }
    }

    internal class HexadecimalColorTextBox : TextBoxWithEditConfirmation, IKeyboardInputTarget
    {
        /// <summary>
        /// Registered under the name "Color", so bindings and styles refer to Color; it binds
        /// two-way by default so a confirmed entry flows back to the source.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty;
        public static readonly DependencyProperty ShowSharpSignProperty;
        public static readonly DependencyProperty UseAlphaChannelProperty;

        static HexadecimalColorTextBox()
        {
            SelectedColorProperty = DependencyProperty.Register("Color", typeof(Color?), typeof(HexadecimalColorTextBox),
                                                                new FrameworkPropertyMetadata(null,
                                                                                              FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                                                    OnColorChanged));
            ShowSharpSignProperty = DependencyProperty.Register("ShowSharpSign", typeof(bool), typeof(HexadecimalColorTextBox),
                                                                new PropertyMetadata(true, OnShowShardSignChanged));
            UseAlphaChannelProperty = DependencyProperty.Register("UseAlphaChannel", typeof(bool), typeof(HexadecimalColorTextBox),
                                                                  new FrameworkPropertyMetadata(false, OnUseAlphaChannelChanged));
            // Text gets a coercion step, so whatever sets Text, including the control's own
            // assignments, passes through CoerceValue first.
            TextProperty.OverrideMetadata(typeof(HexadecimalColorTextBox),
                                          new FrameworkPropertyMetadata(string.Empty,
                                                                        OnTextChanged,
                                                                        CoerceValue));
        }

        #region Base class overrides

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            var text = baseValue as string;

            if (text.IsNotNullOrEmpty())
            {
                var box = d as HexadecimalColorTextBox;

                // With ShowSharpSign on, a missing '#' is added, so "FF0000" is stored as
                // "#FF0000"; with it off, text is stored as given.
                if (box.ShowSharpSign && text[0] != '#')
                    return string.Format("#{0}", text);
            }

            return text;
        }

        #endregion

        public Color? Color
        {
            get { return (Color?) GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        private static void OnColorChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var hexColorTextBox = obj as HexadecimalColorTextBox;
            if (hexColorTextBox != null)
            {
                hexColorTextBox.OnColorChanged((Color?)e.OldValue, (Color?)e.NewValue);
            }
        }

        /// <summary>
        /// A null Color shows as empty text; otherwise the color is formatted per ShowSharpSign and
        /// UseAlphaChannel.
        /// </summary>
        private void OnColorChanged(Color? oldValue, Color? newValue)
        {
            Text = GetColorAsDisplayHexString(newValue);
        }

        private static void OnShowShardSignChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var hexColorTextBox = d as HexadecimalColorTextBox;
            if (hexColorTextBox != null)
            {
                hexColorTextBox.OnShowShardSignChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }

        private void OnShowShardSignChanged(bool oldValue, bool newValue)
        {
            Text = GetColorAsDisplayHexString(Color);
        }

        public bool ShowSharpSign
        {
            get { return (bool) GetValue(ShowSharpSignProperty); }
            set { SetValue(ShowSharpSignProperty, value); }
        }

        private static void OnUseAlphaChannelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var hexTextbox = d as HexadecimalColorTextBox;
            if (hexTextbox != null)
            {
                hexTextbox.OnUseAlphaChannelChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }

        /// <summary>
        /// Turning alpha off only hides the alpha digits; Color keeps its alpha until the next
        /// Enter or focus loss, when the six-digit text parses to an opaque color.
        /// </summary>
        private void OnUseAlphaChannelChanged(bool oldValue, bool newValue)
        {
            Text = GetColorAsDisplayHexString(Color);
        }

        public bool UseAlphaChannel
        {
            get { return (bool)GetValue(UseAlphaChannelProperty); }
            set { SetValue(UseAlphaChannelProperty, value); }
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            if (e.Text.IsNotNullOrEmpty())
            {
                int value;
                // A leading '#' is set aside so only the hex digits are parsed; a lone "#" leaves
                // no digits and goes straight to the length check.
                var digits = e.Text.TrimStart('#');

                // when it's not a hex number, prevent it
                if (digits.Length > 0 && int.TryParse(digits, System.Globalization.NumberStyles.HexNumber, null, out value) == false)
                {
                    e.Handled = true;
                }
                else
                {
                    // handle text too long
                    var length = SelectedText.IsNullOrEmpty()
                                     ? (Text.Length + e.Text.Length)
                                     : (Text.Length + e.Text.Length - SelectedText.Length);

                    // The length after insertion counts a replaced selection as removed. Example
                    // with ShowSharpSign on and no alpha, limit 7: typing into "#FF000" gives 7
                    // and is accepted; a further character gives 8 and is marked handled, which
                    // keeps it out of the text.
                    e.Handled = length > RequiredTextLength();
                }
            }

            base.OnTextInput(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Enter confirms the text before base handling runs.
            if (e.Key == Key.Return)
            {
                ProcessTextEnteredByUser();
            }

            base.OnKeyDown(e);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            ProcessTextEnteredByUser();
        }

        /// <summary>
        /// A complete, convertible text becomes the new Color; a complete but unconvertible one is
        /// replaced by the current Color's text; a short or empty text is restored from Color, or
        /// left as typed when Color is null.
        /// </summary>
        private void ProcessTextEnteredByUser()
        {
            // we're done when text length checks out AND conversion was successful
            if (Text.IsNotNullOrEmpty() && !IsTextLengthTooShort())
            {
                Color outputColor;

                if (TryConvertTextToColor(out outputColor))
                {
                    // When the color differs from the current one, setting Color raises
                    // OnColorChanged, which rewrites Text in its own format, for example "#ff0000"
                    // becomes "#FF0000".
                    Color = outputColor;
                    return;
                }
                else
                {
                    SyncTextWithColor();
                }
            }
            else
            {
                // when text length doesn't check out, we restore it with the current value
                if (Color.HasValue)
                {
                    SyncTextWithColor();
                }
            }
        }

        private void SyncTextWithColor()
        {
            Text = GetColorAsDisplayHexString(Color);
        }

        private bool TryConvertTextToColor(out Color color)
        {
            try
            {
                // Text is non-empty here, as the caller checks; a '#' is added when hidden so
                // ColorConverter receives "#RRGGBB" or "#AARRGGBB", and an unparsable code throws
                // and is reported as false.
                color = (Color)ColorConverter.ConvertFromString(Text[0] == '#' ? Text : string.Format("#{0}", Text));
                return true;
            }
            catch (Exception)
            {
                // The out value must be assigned; the caller ignores it when false is returned.
                color = Colors.Transparent;
                return false;
            }
        }

        private bool IsTextLengthTooShort()
        {
            return Text.Length < RequiredTextLength();
        }

        private int RequiredTextLengthWithShardSign()
        {
            // Lengths of "#AARRGGBB" and "#RRGGBB".
            return UseAlphaChannel ? 9 : 7;
        }



        private int RequiredTextLength()
        {
            var length = RequiredTextLengthWithShardSign();
            // Without the '#', the limits become 8 and 6.
            return ShowSharpSign ? length : length - 1;
        }

        private string GetColorAsDisplayHexString(Color? colorToFormat)
        {
            if (colorToFormat == null || !colorToFormat.HasValue)
                return string.Empty;

            // For an sRGB color, Color.ToString gives "#AARRGGBB", for example "#80FF0000".
            return FormatColorString(colorToFormat.ToString());
        }

        private string FormatColorString(string hexColorString)
        {
            var outputValue = hexColorString;

            // Sanity check format
            if (!UseAlphaChannel && hexColorString.Length != RequiredTextLengthWithShardSign())
            {
                // Removes the two alpha digits after '#': "#80FF0000" becomes "#FF0000".
                outputValue = outputValue.Remove(1, 2);
            }

            if (!ShowSharpSign && outputValue[0] == '#')
            {
                // Then drops the '#' when hidden: "#FF0000" becomes "FF0000".
                outputValue = outputValue.Remove(0, 1);
            }

            return outputValue;
        }
    }
}
