/*
 * A rating prompt initialized with whether its never-show-again option is visible.
 */
namespace Connecter.ViewModels
{
    public interface IRatingViewModel
    {
        IViewModelRequest CloseRequest { get; }
        void Initialize(bool isNeverShowAgainVisible);
    }
}
