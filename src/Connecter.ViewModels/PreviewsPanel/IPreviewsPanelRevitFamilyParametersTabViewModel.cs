namespace Connecter.ViewModels
{
    /// <summary>
    /// The tab of the previews panel with the parameters of a selected Revit family. Its view model implements it; no caller uses a member through it.
    /// </summary>
    public interface IPreviewsPanelRevitFamilyParametersTabViewModel
    {
    }
}
