using System;

namespace Connecter.Input
{
    /// <summary>
    /// Returns true when the event was handled.
    /// </summary>
    public interface IInputEventProcessor
    {
        Boolean ProcessInputEvent(InputEvent evnt);
    }
}
