namespace Connecter.ViewModels
{
    /// <summary>
    /// The asset gallery tab of the previews panel (the previews of the selected asset). Its view model implements it; no caller uses a member through it.
    /// </summary>
    public interface IPreviewsPanelGalleryTabViewModel
    {
    }
}
