namespace Connecter.Services
{
    /// <summary>
    /// The result of a dialog that offers only confirm or cancel.
    /// </summary>
    public enum DialogUserChoice
    {
        OK,
        Cancel,
        // The names the dialogs use for the same choices (the text input dialog's Yes/No buttons).
        Ok = OK,
        Yes = OK,
        No = Cancel
    }
}
