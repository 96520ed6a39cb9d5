/*
 * Represents a pointer move to X and Y, created through Create. TryDispatch forwards the event
 * only to an IMouseMoveInputHandler and returns false for any other object, while Dispatch calls
 * MouseMove on a full IInputHandler.
 */
namespace Connecter.Input
{
    public class MouseMoveInputEvent : InputEvent
    {
        #region Static

        public static MouseMoveInputEvent Create(double x, double y)
        {
            return new MouseMoveInputEvent(InputEventType.MouseMove, x, y);
        }

        #endregion

        public double X { get; private set; }
        public double Y { get; private set; }

        MouseMoveInputEvent(InputEventType type, double x, double y)
            : base(type)
        {
            X = x; 
            Y = y; 
        }

        public override bool TryDispatch(object obj)
        {
            return obj is IMouseMoveInputHandler && ((IMouseMoveInputHandler)obj).MouseMove(this);
        }

        public override bool Dispatch(IInputHandler inputHandler)
        {
            return inputHandler.MouseMove(this);
        }
    }
}
