namespace Connecter.Input
{
    public interface IMouseButtonUpInputHandler
    {
        /// <summary>
        /// Returns true when the event was handled.
        /// </summary>
        bool MouseButtonUp(MouseButtonInputEvent mouseInputEvent);
    }
}
