/*
 * Controls a window's lifetime: it exposes size and position, closes, minimizes or toggles the
 * window, and is disposable.
 */
namespace Connecter.Services
{
    public interface IWindowLifetimeService : IContextAware, System.IDisposable
    {
        double WindowWidth { get; }
        double WindowHeight { get; }
        double WindowPosX { get; }
        double WindowPosY { get; }

        void CloseWindow();
        void MinimizeWindow();
        void ToggleWindowState();

        /// <summary>
        /// Write-only: the callback to run when the window closes.
        /// </summary>
        System.Action OnWindowClosedAction { set; }
    }
}
