/*
 * Runs the bound commands of the Add and Save buttons from event handlers and moves keyboard focus
 * around the description text box.
 */
using Connecter.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Connecter.Views
{
    public partial class GalleryPropertiesView : UserControl
    {
        public GalleryPropertiesView()
        {
            InitializeComponent();           
        }

        /// <summary>
        /// Runs the clicked button's command, then focuses the description box and selects its
        /// whole text, so new typing replaces it.
        /// </summary>
        private void OnAddButtonClickEventHandler(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;

            if (btn != null)
            {
                btn.Command.Execute(btn.CommandParameter);                
            }

            if (DescriptionTextBox != null)
            {
                DescriptionTextBox.Focus();
                DescriptionTextBox.CaretIndex = DescriptionTextBox.Text.Length;
                DescriptionTextBox.Select(0, DescriptionTextBox.Text.Length);
            }
        }

        private void OnDescriptionTextBoxKeyDownEventHandler(object sender, KeyEventArgs e)
        {
            if (SaveButton != null)
            {
                // Modifiers must equal Control exactly, so Ctrl+Shift+Return does not save; focus
                // is cleared before the save command runs.
                if (e.Key == Key.Tab || (e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.Control))
                {
                    Keyboard.ClearFocus();

                    SaveButton.Command.Execute(SaveButton.CommandParameter);
                }
            }
        }
    }
}
