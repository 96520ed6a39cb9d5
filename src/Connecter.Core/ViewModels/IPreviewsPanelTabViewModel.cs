/*
 * Whether this previews panel tab is the active one.
 */
namespace Connecter.ViewModels
{
    public interface IPreviewsPanelTabViewModel
    {
        bool IsActiveTab { get; }
    }
}
