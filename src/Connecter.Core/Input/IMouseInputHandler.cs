namespace Connecter.Input
{
    /// <summary>
    /// Handles every mouse event: button down and up, move and wheel.
    /// </summary>
    public interface IMouseInputHandler : IMouseButtonDownInputHandler, IMouseButtonUpInputHandler, IMouseMoveInputHandler, IMouseWheelInputHandler
    {
    }
}
