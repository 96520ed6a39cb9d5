/*
 * Base for typed input events; TryDispatch hands the event to Dispatch only when the target
 * implements IInputHandler, and returns false for anything else, including null.
 */
using System;

namespace Connecter.Input
{
    public abstract class InputEvent
    {
        public InputEventType Type { get; private set; }

        public InputEvent(InputEventType type)
        {
            Type = type;
        }

        public virtual bool TryDispatch(object obj)
        {
            return obj is IInputHandler && Dispatch((IInputHandler)obj);
        }

        public abstract bool Dispatch(IInputHandler inputHandler);
    }
}
