using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace Connecter.Controls
{
    /// <summary>
    /// Makes a text box the edit box of a tree node's name: bound two-way to the node's
    /// IsInEditMode, the box shows only while the node is in edit mode and then takes the focus with
    /// the name selected. Enter, or leaving the box, writes the typed name to the node (the box's
    /// Text binding uses UpdateSourceTrigger=Explicit) and ends edit mode; Escape puts back the
    /// node's name and ends edit mode. The node view models act when edit mode ends (rename, or a
    /// new folder, tag or collection created from a placeholder).
    /// </summary>
    public static class TreeNodeNameEditing
    {
        public static readonly DependencyProperty IsEditingProperty = DependencyProperty.RegisterAttached(
            "IsEditing",
            typeof(bool),
            typeof(TreeNodeNameEditing),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsEditingChanged));

        private static readonly DependencyProperty IsHookedProperty = DependencyProperty.RegisterAttached(
            "IsHooked",
            typeof(bool),
            typeof(TreeNodeNameEditing),
            new PropertyMetadata(false));

        public static bool GetIsEditing(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsEditingProperty);
        }

        public static void SetIsEditing(DependencyObject obj, bool value)
        {
            obj.SetValue(IsEditingProperty, value);
        }

        private static void OnIsEditingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBox = d as TextBox;
            if (textBox == null)
                return;

            if (!(bool)textBox.GetValue(IsHookedProperty))
            {
                textBox.SetValue(IsHookedProperty, true);
                textBox.PreviewKeyDown += OnTextBoxPreviewKeyDownEventHandler;
                textBox.LostKeyboardFocus += OnTextBoxLostKeyboardFocusEventHandler;
                textBox.IsVisibleChanged += OnTextBoxIsVisibleChangedEventHandler;
                textBox.GotFocus += OnTextBoxGotFocusEventHandler;
            }

            textBox.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// The box takes the focus once it is on screen, so typing replaces the whole name.
        /// </summary>
        private static void OnTextBoxIsVisibleChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            if (!textBox.IsVisible || !GetIsEditing(textBox))
                return;

            textBox.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                if (!GetIsEditing(textBox))
                    return;

                textBox.Focus();
                Keyboard.Focus(textBox);
                textBox.SelectAll();
            }));
        }

        /// <summary>
        /// A tree item selects itself when something inside it gets the focus; a node in edit mode
        /// (a new folder or tag placeholder among them) is not to be selected, so the box's focus
        /// goes no further.
        /// </summary>
        private static void OnTextBoxGotFocusEventHandler(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
        }

        private static void OnTextBoxPreviewKeyDownEventHandler(object sender, KeyEventArgs e)
        {
            var textBox = (TextBox)sender;
            if (!GetIsEditing(textBox))
                return;

            if (e.Key == Key.Return)
            {
                EndEditing(textBox, true);
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                EndEditing(textBox, false);
                e.Handled = true;
            }
        }

        private static void OnTextBoxLostKeyboardFocusEventHandler(object sender, KeyboardFocusChangedEventArgs e)
        {
            var textBox = (TextBox)sender;
            if (GetIsEditing(textBox))
                EndEditing(textBox, true);
        }

        /// <summary>
        /// The name goes to the node before edit mode ends, since leaving edit mode is what makes
        /// the node act on it.
        /// </summary>
        private static void EndEditing(TextBox textBox, bool commit)
        {
            BindingExpression binding = textBox.GetBindingExpression(TextBox.TextProperty);
            if (binding != null)
            {
                if (commit)
                    binding.UpdateSource();
                else
                    binding.UpdateTarget();
            }

            textBox.SetCurrentValue(IsEditingProperty, false);
        }
    }
}
