/*
 * A previews panel tab that processes input events and exposes its input handling view model.
 */
using Connecter.Input;

namespace Connecter.ViewModels
{
    public interface IPreviewsPanelInputHandligTabViewModel : IInputEventProcessor
    {
        IPreviewsPanelInputHandlingViewModel InputHandlingViewModel { get; }
    }
}
