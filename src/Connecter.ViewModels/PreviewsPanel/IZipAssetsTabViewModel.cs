namespace Connecter.ViewModels
{
    /// <summary>
    /// The tab of the previews panel listing the entries of a selected archive. Its view model implements it; no caller uses a member through it.
    /// </summary>
    public interface IZipAssetsTabViewModel
    {
    }
}
