namespace Connecter.ViewModels
{
    /// <summary>
    /// The tab of the previews panel with the parameters of the interactive 3D preview. Its view model implements it; no caller uses a member through it.
    /// </summary>
    public interface IInteractivePreviewParametersTabViewModel
    {
    }
}
