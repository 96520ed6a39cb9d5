/*
 * Lists the button sets a message dialog can offer.
 */
namespace Connecter.Services
{
    public enum MessageDialogOption
    {
        OK,
        OKCancel,
        YesNo,
        YesNoCancel
    }
}
