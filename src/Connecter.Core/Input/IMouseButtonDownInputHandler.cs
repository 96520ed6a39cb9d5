namespace Connecter.Input
{
    public interface IMouseButtonDownInputHandler
    {
        /// <summary>
        /// Returns true when the event was handled.
        /// </summary>
        bool MouseButtonDown(MouseButtonInputEvent mouseInputEvent);
    }
}
