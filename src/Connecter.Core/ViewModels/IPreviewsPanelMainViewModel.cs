/*
 * Collapse flags for the single and multiple previews panels, and their orientation.
 */
namespace Connecter.ViewModels
{
    public interface IPreviewsPanelMainViewModel
    {
        bool IsSinglePreviewsPanelCollapsed { get; set; }
        bool IsMultiPreviewsPanelCollapsed { get; set; }

        bool IsVertical { get; set; }
    }
}
