namespace Connecter.Services
{
    /// <summary>
    /// Prompts for one text value; the result carries the text when the user confirms.
    /// </summary>
    public interface ITextInputDialog : IDispatcherObject<ITextInputDialog>, IDialog<TextInputDialogResult, TextInputDialogOptions>
    {
    }
}
