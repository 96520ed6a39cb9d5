/*
 * Sets the dialog's caption, then shows the dialog and returns its own result.
 */
namespace Connecter.Services {
    public static class TextInputDialogExtensions {
        public static TextInputDialogResult ShowDialog(this ITextInputDialog dialog, string caption) {
            dialog.Caption = caption;
            return dialog.ShowDialog();
        }
    }
}
