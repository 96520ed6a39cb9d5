/*
 * Shows WatermarkText through its default style and publishes whether the box has text in the
 * read-only HasText property, refreshed on every text change.
 */
using System.Windows;
using System.Windows.Controls;

namespace Connecter.Controls
{
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkTextProperty =
            DependencyProperty.Register("WatermarkText", typeof(string), typeof(WatermarkTextBox), new PropertyMetadata(string.Empty));

        /// <summary>
        /// The key is private, so only this class can set HasText; outside code and style triggers
        /// can read it through HasTextProperty.
        /// </summary>
        private static readonly DependencyPropertyKey HasTextPropertyKey =
            DependencyProperty.RegisterReadOnly("HasText", typeof(bool), typeof(WatermarkTextBox), new PropertyMetadata(false));

        public static readonly DependencyProperty HasTextProperty = HasTextPropertyKey.DependencyProperty;

        static WatermarkTextBox()
        {
            // Uses the default style keyed by this type, which shows WatermarkText; the derived
            // text boxes inherit it.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WatermarkTextBox), new FrameworkPropertyMetadata(typeof(WatermarkTextBox)));
        }

        public string   WatermarkText
        {
            get { return (string) GetValue(WatermarkTextProperty); }
            set { SetValue(WatermarkTextProperty, value); }
        }

        public bool HasText
        {
            get { return (bool) GetValue(HasTextProperty); }
            private set { SetValue(HasTextPropertyKey, value); }
        }

        protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // Clearing all text sets HasText back to false.
            HasText = !string.IsNullOrEmpty(Text);
        }
    }
}
