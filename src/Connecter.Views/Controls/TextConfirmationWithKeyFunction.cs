using System.Windows;
using System.Windows.Input;

namespace Connecter.Controls {
    public static class TextConfirmationWithKeyFunction {
        /// <summary>
        /// Escape, or Enter with Control as the only modifier, clears focus to leave text editing
        /// and marks the key handled. If clearing focus throws, the key stays unhandled and false
        /// is returned.
        /// </summary>
        public static bool Execute(DependencyObject obj, KeyEventArgs e) {
            if (e.Key == Key.Escape || (e.Key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.Control)) {
                try {
                    FocusManager.SetFocusedElement(FocusManager.GetFocusScope(obj), null);
                    Keyboard.ClearFocus();
                    e.Handled = true;
                    return true;
                }
                catch (System.Exception) {
                }
            }
            return false;
        }
    }
}
