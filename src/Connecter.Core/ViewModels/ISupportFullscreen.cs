/*
 * Reports and toggles fullscreen state.
 */
namespace Connecter.ViewModels
{
    public interface ISupportFullscreen
    {
        bool IsInFullscreen { get; }
        void ToggleFullscreen();
    }
}
