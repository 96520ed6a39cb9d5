/*
 * Filters typed input through an optional ITextValidator: each piece of typed text that fails is
 * blocked and passed to OnInvalidTextDetected. Turning IsValidationEnabled back on also checks the
 * existing text and clears it when it fails. With no validator set, nothing is checked.
 */
using System.Windows;
using System.Windows.Input;

namespace Connecter.Controls
{
    public class TextValidatingWatermarkTextBox : WatermarkTextBox
    {
        public static readonly DependencyProperty   TextValidatorProperty = DependencyProperty.Register("TextValidator", typeof(ITextValidator), typeof(TextValidatingWatermarkTextBox), new PropertyMetadata(null));
        public static readonly DependencyProperty   IsValidationEnabledProperty = DependencyProperty.Register("IsValidationEnabled", typeof(bool), typeof(TextValidatingWatermarkTextBox), new PropertyMetadata(true, OnIsValidationEnabledChanded));

        public ITextValidator TextValidator
        {
            get { return (ITextValidator) GetValue(TextValidatorProperty); }
            set { SetValue(TextValidatorProperty, value); }
        }

        public bool IsValidationEnabled
        {
            get { return (bool) GetValue(IsValidationEnabledProperty); }
            set { SetValue(IsValidationEnabledProperty, value); }
        }

        private static void OnIsValidationEnabledChanded(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TextValidatingWatermarkTextBox)d).OnIsValidationEnabledChanged((bool)e.NewValue);
        }

        private void OnIsValidationEnabledChanged(bool newValue)
        {
            // Only a change to true checks the text; turning validation off leaves the text as it
            // is.
            if (newValue && Text.IsNotEmpty())
            {
                var validator = TextValidator;

                if (validator != null && !validator.IsValid(Text))
                {
                    // Invalid text is cleared as a whole rather than trimmed.
                    Text = null; 
                }
            }
        }

        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            var validator = TextValidator;

            if (e.Text.IsNotNullOrEmpty() && validator != null && IsValidationEnabled)
            {
                // Only the newly typed text is checked, not the whole text it would produce, so
                // the validator sees single characters or short compositions.
                var isValid = validator.IsValid(e.Text);
                
                if (!isValid)
                {
                    // Marking it handled and returning before base.OnTextInput keeps the text out
                    // of the box.
                    e.Handled = true;
                    OnInvalidTextDetected(e.Text);
                    return;
                }
            }

            base.OnTextInput(e);
        }

        /// <summary>
        /// Derived classes can take specific actions when invalid text detected.
        /// </summary>
        protected virtual void OnInvalidTextDetected(string text)
        {
            
        }
    }
}
