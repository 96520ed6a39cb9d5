/*
 * Accepts integer input through a TextBoxIntegerInputBehavior attached in the constructor and fed
 * this control's MinValue, MaxValue and DefaultValue through one-way bindings, so later changes to
 * those properties reach the behavior. Once loaded, empty text is filled with DefaultValue, and
 * Add steps the shown number.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interactivity;

using Connecter.Interactivity;

namespace Connecter.Controls
{
    public class IntegerInputTextBox : SelectTextOnFocusTextBox
    {
        /// <summary>
        /// With no values set, the range is -99 to 99.
        /// </summary>
        public static readonly DependencyProperty   MinValueProperty = DependencyProperty.Register("MinValue", typeof(int), typeof(IntegerInputTextBox), new FrameworkPropertyMetadata(-99));
        public static readonly DependencyProperty   MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(int), typeof(IntegerInputTextBox), new FrameworkPropertyMetadata(99));
        public static readonly DependencyProperty   DefaultValueProperty = DependencyProperty.Register("DefaultValue", typeof(int), typeof(IntegerInputTextBox), new PropertyMetadata(0));

        public int  MinValue
        {
            get { return (int) GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public int  MaxValue
        {
            get { return (int) GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public int  DefaultValue
        {
            get { return (int) GetValue(DefaultValueProperty); }
            set { SetValue(DefaultValueProperty, value); }
        }

        public IntegerInputTextBox()
        {
            var behavior = new TextBoxIntegerInputBehavior();

            // Setting Source to this control keeps the behavior in step with it without needing a
            // data context.
            BindingOperations.SetBinding(behavior, TextBoxIntegerInputBehavior.MinValueProperty, new Binding("MinValue") { Source = this, Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(behavior, TextBoxIntegerInputBehavior.MaxValueProperty, new Binding("MaxValue") { Source = this, Mode = BindingMode.OneWay });
            BindingOperations.SetBinding(behavior, TextBoxIntegerInputBehavior.DefaultValueProperty, new Binding("DefaultValue") { Source = this, Mode = BindingMode.OneWay });
            
            // Attach behavior to textbox instance
            Interaction.GetBehaviors(this).Add(behavior);
            Loaded += OnLoadedEventHandler;
        }

        public void Add(int delta)
        {
            // Text that does not parse as an int, such as a lone "-", is left unchanged; the
            // result is not limited to MinValue or MaxValue here, so "99" plus 1 gives "100".
            if (Text.IsNotNullOrEmpty())
            {
                int value;
                if (int.TryParse(Text, out value))
                    Text = (value + delta).ToString();
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            // Every preview key press reaches TextConfirmationWithKeyFunction, even one the base
            // class marked handled.
            TextConfirmationWithKeyFunction.Execute(this, e);
        }

        ///<summary>Handle the Loaded event to initialize the text with the default value.</summary>
        private void OnLoadedEventHandler(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes the default fill run only on the first Loaded, so text cleared
            // later is not refilled when the control is loaded again.
            Loaded -= OnLoadedEventHandler;

            if (Text.IsNullOrEmpty())
                Text = DefaultValue.ToString();
        }
    }
}
