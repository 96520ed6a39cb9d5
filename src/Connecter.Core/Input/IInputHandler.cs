namespace Connecter.Input
{
    /// <summary>
    /// Handles every keyboard and mouse event; InputEvent.Dispatch calls the method matching the
    /// event. Each method returns true when the event was handled.
    /// </summary>
    public interface IInputHandler : IKeyInputHandler, IMouseInputHandler
    {
    }
}
