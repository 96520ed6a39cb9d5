/*
 * Options for a multi-field text input dialog. Each instance owns its own new six-field list.
 */
namespace Connecter.Services
{
    public class MultiFieldTextInputDialogOptions
    {
        public MultiFieldTextInputDialogFieldsList FieldsList { get; private set; }

        public MultiFieldTextInputDialogOptions()
        {
            FieldsList = new MultiFieldTextInputDialogFieldsList();
        }
    }
}
