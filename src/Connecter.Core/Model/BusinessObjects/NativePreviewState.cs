/*
 * Names the states of an item's native preview, from not loaded to initialized.
 */
namespace Connecter.Model.BusinessObjects
{
    public enum NativePreviewState
    {
        NotLoaded,
        NotAvailable,
        RequiresInitialization,
        Initialized
    }
}
