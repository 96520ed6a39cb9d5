namespace Connecter.Services
{
    /// <summary>
    /// The result of a dialog that offers only confirm or cancel.
    /// </summary>
    public enum DialogUserChoice
    {
        OK,
        Cancel
    }
}
