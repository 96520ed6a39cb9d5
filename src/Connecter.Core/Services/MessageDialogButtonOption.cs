/*
 * Button sets for a message dialog; OK is the zero value.
 */
namespace Connecter.Services
{
    public enum MessageDialogButtonOption
    {
        OK,
        OKCancel,
        YesNo,
        YesNoCancel
    }
}
