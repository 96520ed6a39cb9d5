namespace Connecter.ViewModels
{
    /// <summary>
    /// The tab of the previews panel listing the assets of a selected package of UAssets. Its view model implements it; no caller uses a member through it.
    /// </summary>
    public interface IUAssetsPackageTabViewModel
    {
    }
}
