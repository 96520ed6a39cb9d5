namespace Connecter.ViewModels
{
    /// <summary>
    /// The material builder tab of the previews panel. Its view model implements it; no caller uses a member through it.
    /// </summary>
    public interface IPreviewsPanelMaterialBuilderTabViewModel
    {
    }
}
