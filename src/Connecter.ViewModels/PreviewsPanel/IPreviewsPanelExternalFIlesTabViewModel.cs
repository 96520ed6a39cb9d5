namespace Connecter.ViewModels
{
    /// <summary>
    /// The tab of the previews panel listing the external files (bitmaps, XRefs, proxies) a selected asset refers to. Its view model implements it; no caller uses a member through it.
    /// </summary>
    public interface IPreviewsPanelExternalFIlesTabViewModel
    {
    }
}
