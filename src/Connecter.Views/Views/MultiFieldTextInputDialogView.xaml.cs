using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Connecter.Services;

namespace Connecter.Views
{
    /// <summary>
    /// Window of <see cref="MultiFieldTextInputDialogPresenterService"/>: the visible fields of a
    /// fields list, each with its caption, and OK/Cancel. Only OK writes the typed values back.
    /// </summary>
    public partial class MultiFieldTextInputDialogView : Window
    {
        private readonly List<KeyValuePair<ITextField, Func<string>>> mInputs = new List<KeyValuePair<ITextField, Func<string>>>();

        public MultiFieldTextInputDialogView(MultiFieldTextInputDialogFieldsList fieldsList)
        {
            InitializeComponent();

            // Closing the window any other way than OK counts as cancel.
            UserChoice = DialogUserChoice.Cancel;

            foreach (ITextField field in fieldsList.Fields)
            {
                if (!field.IsVisible)
                {
                    continue;
                }

                FieldsPanel.Children.Add(new TextBlock { Text = field.Caption, TextWrapping = TextWrapping.Wrap });

                Func<string> readInput;
                if (field.IsPasswordField)
                {
                    var passwordBox = new PasswordBox { Password = field.Text ?? string.Empty, Margin = new Thickness(0, 2, 0, 8) };
                    FieldsPanel.Children.Add(passwordBox);
                    readInput = () => passwordBox.Password;
                }
                else
                {
                    var textBox = new TextBox { Text = field.Text ?? string.Empty, Margin = new Thickness(0, 2, 0, 8) };
                    FieldsPanel.Children.Add(textBox);
                    readInput = () => textBox.Text;
                }

                mInputs.Add(new KeyValuePair<ITextField, Func<string>>(field, readInput));
            }

            Loaded += (s, e) =>
            {
                if (FieldsPanel.Children.Count > 1)
                {
                    ((Control)FieldsPanel.Children[1]).Focus();
                }
            };
        }

        public DialogUserChoice UserChoice { get; private set; }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            foreach (var input in mInputs)
            {
                input.Key.Text = input.Value();
            }

            UserChoice = DialogUserChoice.OK;
            DialogResult = true;
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            UserChoice = DialogUserChoice.Cancel;
            DialogResult = false;
        }
    }
}
