/*
 * How a multi-button dialog closed: by the user or by a button.
 */
namespace Connecter.Services
{
    public enum MultiButtonDialogResult
    {
        ClosedByUser,
        ClosedByButtonClick
    }
}
