/*
 * Filters what a user can put into a TextBox, leaving the rules to subclasses through
 * ValidateText, ValueWhenEmpty and ShouldHandleEnterKeyDown. Typed input is checked by building
 * the text as it would look after the keystroke, and a failing result is cancelled. Pastes are
 * checked the same way, Enter pushes the text to its binding source, and losing focus with an
 * empty box fills in ValueWhenEmpty. Handlers are added in OnAttached and removed in OnDetaching.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Connecter.Interactivity
{
    abstract class TextBoxInputBehaviorBase : Behavior<TextBox>
    {
        protected abstract string ValueWhenEmpty { get; }
        protected abstract bool ValidateText(string text);
        protected virtual  bool ShouldHandleEnterKeyDown { get { return true; } }
        protected TextBox TextBox { get { return AssociatedObject; } }

        protected override void OnAttached()
        {
            base.OnAttached();

            TextBox.PreviewKeyDown += OnPreviewKeyDownEventHandler;
            TextBox.PreviewTextInput += OnPreviewTextInputEventHandler;
            TextBox.PreviewLostKeyboardFocus += OnPreviewLostKeyboardFocusEventHandler;
            DataObject.AddPastingHandler(TextBox, OnPastingEventHandlerHandler);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            TextBox.PreviewKeyDown -= OnPreviewKeyDownEventHandler;
            TextBox.PreviewTextInput -= OnPreviewTextInputEventHandler;
            TextBox.PreviewLostKeyboardFocus -= OnPreviewLostKeyboardFocusEventHandler;
            DataObject.RemovePastingHandler(TextBox, OnPastingEventHandlerHandler);
        }

        /// <summary>
        /// Builds the text with the selection cut out and reports whether a selection existed. When
        /// the selection starts at or past the end, it returns true with text left null.
        /// </summary>
        bool TreatSelectedText(out string text)
        {
            text = null;

            if (TextBox.SelectionLength <= 0)
                return false; ;

            int length = TextBox.Text.Length;

            if (TextBox.SelectionStart >= length)
                return true; ;

            // Clamps an overlong selection on the TextBox itself. For example, "abcdef" with start
            // 4 and length 5 gets length 2, and the result is "abcd".
            if (TextBox.SelectionStart + TextBox.SelectionLength >= length)
                TextBox.SelectionLength = length - TextBox.SelectionStart;

            text = TextBox.Text.Remove(TextBox.SelectionStart, TextBox.SelectionLength);

            return true;
        }

        void OnPreviewTextInputEventHandler(object sender, TextCompositionEventArgs e)
        {
            string nextValue;

            // A caret past the end of the text leaves the current text as the value to validate.
            if(TextBox.Text.Length < TextBox.CaretIndex)
                nextValue = TextBox.Text;
            else
            {
                // Typed text replaces the selection when there is one; otherwise it goes in at the
                // caret. For example, "12" with the caret at 1 and "5" typed gives "152".
                if (TreatSelectedText(out nextValue))
                    nextValue = nextValue.Insert(TextBox.SelectionStart, e.Text);
                else
                    nextValue = TextBox.Text.Insert(TextBox.CaretIndex, e.Text);
            }

            // Setting Handled stops WPF from applying input that would make the text invalid.
            e.Handled = !ValidateText(nextValue);
        }

        void OnPreviewKeyDownEventHandler(object sender, KeyEventArgs e)
        {
            // Enter with non-empty text writes the text to the binding source at once. The key is
            // marked handled only when a binding exists and the subclass asks for it.
            if (e.Key == Key.Return && StringUtil.IsNotNullOrEmpty(TextBox.Text))
            {
                var bindingExpression = TextBox.GetBindingExpression(TextBox.TextProperty);
                if (bindingExpression != null)
                {
                    bindingExpression.UpdateSource();
                    e.Handled = ShouldHandleEnterKeyDown;
                }
            }
        }

        void OnPreviewLostKeyboardFocusEventHandler(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Runs on every focus loss, so an emptied box gets the subclass's fallback value
            // whenever that value is non-empty.
            if (StringUtil.IsNullOrEmpty(TextBox.Text) && StringUtil.IsNotNullOrEmpty(ValueWhenEmpty))
                TextBox.Text = ValueWhenEmpty;
        }

        void OnPastingEventHandlerHandler(object sender, DataObjectPastingEventArgs e)
        {
            // Data that has no text format is always refused. Text is validated on its own, not
            // merged with the box's current content.
            if (e.DataObject.GetDataPresent(DataFormats.Text))
            {
                string text = Convert.ToString(e.DataObject.GetData(DataFormats.Text));

                if (!ValidateText(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }
    }
}
