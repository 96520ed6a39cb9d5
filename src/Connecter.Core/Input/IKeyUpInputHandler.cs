namespace Connecter.Input
{
    public interface IKeyUpInputHandler
    {
        /// <summary>
        /// Returns true when the event was handled.
        /// </summary>
        bool KeyUp(KeyInputEvent keyInputEvent);
    }
}
