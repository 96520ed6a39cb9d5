/*
 * Gives an interactive tool an input event processor for its viewport.
 */
using Connecter.Input;
using JetBrains.Annotations;

namespace Connecter.ViewModels
{
    public interface IInteractiveToolViewModel
    {
        // ReSharper disable once InconsistentNaming
        IInputEventProcessor InteractiveViewportViewModel { get; }
    }
}
