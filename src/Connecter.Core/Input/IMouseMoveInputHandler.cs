namespace Connecter.Input
{
    public interface IMouseMoveInputHandler
    {
        /// <summary>
        /// Returns true when the event was handled.
        /// </summary>
        bool MouseMove(MouseMoveInputEvent mouseMoveInputEvent);
    }
}
