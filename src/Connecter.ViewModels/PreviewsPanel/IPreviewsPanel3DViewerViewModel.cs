namespace Connecter.ViewModels
{
    /// <summary>
    /// The interactive 3D viewer tab of the previews panel. Its view model implements it; no caller uses a member through it.
    /// </summary>
    public interface IPreviewsPanel3DViewerViewModel
    {
    }
}
