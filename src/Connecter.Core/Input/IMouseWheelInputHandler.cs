namespace Connecter.Input
{
    public interface IMouseWheelInputHandler
    {
        /// <summary>
        /// Returns true when the event was handled.
        /// </summary>
        bool MouseWheel(MouseWheelInputEvent mouseWheelInputEvent);
    }
}
