namespace Connecter.ViewModels
{
    /// <summary>
    /// The tab of the previews panel showing the metadata of the selected assets. Its view model implements it; no caller uses a member through it.
    /// </summary>
    public interface IPreviewsPanelAssetsMetadataViewModel
    {
    }
}
