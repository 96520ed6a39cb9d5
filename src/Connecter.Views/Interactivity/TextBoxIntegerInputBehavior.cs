/*
 * Keeps a TextBox to whole numbers bounded by the MinValue and MaxValue dependency properties.
 * While typing, the base class's per-keystroke check only rejects text that does not parse or
 * exceeds MaxValue. When focus leaves, the value is checked against both bounds, and bad or empty
 * text is replaced by the value remembered when focus arrived, or by MinValue or zero. The base
 * class subscribes to PreviewLostKeyboardFocus before this class does.
 */
using System.Windows;
using System.Windows.Input;

namespace Connecter.Interactivity
{
    class TextBoxIntegerInputBehavior : TextBoxInputBehaviorBase
    {
        /// <summary>
        /// The defaults of int.MinValue, int.MaxValue and 0 leave every int in range until the
        /// bounds are set.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(int), typeof(TextBoxIntegerInputBehavior), new FrameworkPropertyMetadata(int.MinValue));

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(int), typeof(TextBoxIntegerInputBehavior), new FrameworkPropertyMetadata(int.MaxValue));

        public static readonly DependencyProperty DefaultValueProperty =
            DependencyProperty.Register("DefaultValue", typeof(int), typeof(TextBoxIntegerInputBehavior), new PropertyMetadata(0));

        /// <summary>
        /// Holds the text the box had when focus arrived, if it parsed as an int, so an invalid
        /// edit can be undone when focus leaves.
        /// </summary>
        string mLastKnownValue;

        public int MinValue
        {
            get { return (int)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public int MaxValue
        {
            get { return (int)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public int DefaultValue
        {
            get { return (int)GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            TextBox.GotKeyboardFocus += OnTextBoxGotKeyboardFocusEventHandler;
            TextBox.PreviewLostKeyboardFocus += OnTextBoxPreviewLostKeyboardFocusEventHandler;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            TextBox.GotKeyboardFocus -= OnTextBoxGotKeyboardFocusEventHandler;
            TextBox.PreviewLostKeyboardFocus -= OnTextBoxPreviewLostKeyboardFocusEventHandler;
        }

        protected override string ValueWhenEmpty
        {
            get { return DefaultValue.ToString(); }
        }

        /// <summary>
        /// Only the upper bound is checked here, so a value below MinValue can be typed; for
        /// example, "1" is accepted while MinValue is 10, and the lower bound is enforced when
        /// focus leaves.
        /// </summary>
        protected override bool ValidateText(string text)
        {
            int number = 0;

            if (!int.TryParse(text, out number))
                return false;

            return number <= MaxValue;
        }

        bool IsValueInRange(int value)
        {
            return value >= MinValue && value <= MaxValue;
        }

        /// <summary>
        /// Uses MinValue only when it is positive. For example, MinValue 5 gives "5", and MinValue
        /// -3 gives "0".
        /// </summary>
        void SetMinValueOrZero()
        {
            int minValue = MinValue;

            if (minValue > 0)
                TextBox.Text = minValue.ToString();
            else
                TextBox.Text = "0";
        }

        void OnTextBoxGotKeyboardFocusEventHandler(object sender, KeyboardFocusChangedEventArgs e)
        {
            int number = 0;

            // Text that does not parse leaves mLastKnownValue unchanged, which is null after the
            // previous focus loss.
            if (int.TryParse(TextBox.Text, out number))
                mLastKnownValue = TextBox.Text;
        }

        void OnTextBoxPreviewLostKeyboardFocusEventHandler(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (StringUtil.IsNullOrEmpty(TextBox.Text))
                SetMinValueOrZero();
            else
            {
                int number = 0;

                // For example, with bounds 1 to 100 and "50" remembered on focus, an edit to "0"
                // is restored to "50" when focus leaves.
                if (!int.TryParse(TextBox.Text, out number) || !IsValueInRange(number))
                {
                    if (StringUtil.IsNotNullOrEmpty(mLastKnownValue))
                        TextBox.Text = mLastKnownValue;
                    else
                        SetMinValueOrZero();
                }
            }

            // Clearing the value keeps a later focus session from restoring text remembered in an
            // earlier one.
            mLastKnownValue = null;
        }
    }
}
