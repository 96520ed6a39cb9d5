namespace Connecter.ViewModels
{
    /// <summary>
    /// An asset listed in a previews panel tab; its view tells when it is loaded, and the
    /// thumbnail and details are read then.
    /// </summary>
    public interface IPreviewsPanelAssetViewModel
    {
        bool IsViewLoaded { get; set; }
    }
}
