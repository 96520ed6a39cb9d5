namespace Connecter.Services
{
    /// <summary>
    /// Lets the user pick one or more files; FileFolderBrowserDialogsExtensions wraps it.
    /// </summary>
    public interface IFileBrowserDialog : IDispatcherObject<IFileBrowserDialog>, IDialog<FileBrowserDialogResult, FileBrowserDialogOptions>
    {
    }
}
