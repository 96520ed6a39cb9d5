namespace Connecter.Services
{
    /// <summary>
    /// Shows the fields of the options' fields list at once; the typed values stay in those fields, the result is the user's choice.
    /// </summary>
    public interface IMultiFieldTextInputDialog : IDispatcherObject<IMultiFieldTextInputDialog>, IDialog<DialogUserChoice, MultiFieldTextInputDialogOptions>
    {
    }
}
