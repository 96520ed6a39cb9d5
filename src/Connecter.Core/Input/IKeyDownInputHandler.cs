namespace Connecter.Input
{
    public interface IKeyDownInputHandler
    {
        /// <summary>
        /// Returns true when the event was handled.
        /// </summary>
        bool KeyDown(KeyInputEvent keyInputEvent);
    }
}
