namespace Connecter.Input
{
    /// <summary>
    /// Handles both key down and key up events.
    /// </summary>
    public interface IKeyInputHandler : IKeyDownInputHandler, IKeyUpInputHandler
    {
    }
}
