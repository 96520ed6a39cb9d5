/*
 * Kinds of message dialog; Information is the zero value.
 */
namespace Connecter.Services
{
    public enum MessageDialogType
    {
        Information,
        Question,
        Warning,
        Error
    }
}
