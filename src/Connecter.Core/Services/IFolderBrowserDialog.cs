namespace Connecter.Services
{
    /// <summary>
    /// Lets the user pick a folder; FileFolderBrowserDialogsExtensions wraps it.
    /// </summary>
    public interface IFolderBrowserDialog : IDispatcherObject<IFolderBrowserDialog>, IDialog<FolderBrowserDialogResult, FolderBrowserDialogOptions>
    {
    }
}
