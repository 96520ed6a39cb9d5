namespace Connecter.ViewModels
{
    /// <summary>
    /// The tab of the previews panel listing the families of a selected Revit file. Its view model implements it; no caller uses a member through it.
    /// </summary>
    public interface IPreviewsPanelRevitFamiliesTabViewModel
    {
    }
}
