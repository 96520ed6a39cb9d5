namespace Connecter.ViewModels
{
    /// <summary>
    /// View model inside a previews panel tab that handles the input given to the tab (a viewport
    /// or material preview).
    /// </summary>
    public interface IPreviewsPanelInputHandlingViewModel
    {
    }
}
