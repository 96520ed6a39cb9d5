/*
 * Represents a mouse button press or release at a position, together with the button and click
 * count. Instances are created only through the static MouseDown and MouseUp factories, and the
 * Point overloads just split the point into X and Y. TryDispatch sends the event to an object that
 * implements the matching down or up handler interface, while Dispatch calls the matching method
 * on a full IInputHandler. Both return false for any other event type.
 */
using System.Windows;
using System.Windows.Input;

namespace Connecter.Input
{
    public class MouseButtonInputEvent : InputEvent
    {
        #region Static

        public static MouseButtonInputEvent MouseDown(MouseButton button, Point p, int clicksCount)
        {
            return MouseDown(button, p.X, p.Y, clicksCount);
        }

        public static MouseButtonInputEvent MouseUp(MouseButton button, Point p, int clicksCount)
        {
            return MouseUp(button, p.X, p.Y, clicksCount);
        }

        public static MouseButtonInputEvent MouseDown(MouseButton button, double x, double y, int clicksCount)
        {
            return new MouseButtonInputEvent(InputEventType.MouseDown, button, x, y, clicksCount);
        }

        public static MouseButtonInputEvent MouseUp(MouseButton button, double x, double y, int clicksCount)
        {
            return new MouseButtonInputEvent(InputEventType.MouseUp, button, x, y, clicksCount);
        }

        #endregion

        public MouseButton Button { get; private set; }

        public int ClicksCount { get; private set; }

        public double X { get; private set; }

        public double Y { get; private set; }

        public bool IsForLeftButton => Button == MouseButton.Left;

        public bool IsForRightButton => Button == MouseButton.Right;

        /// <summary>
        /// Tests for exactly 2, so a triple click with ClicksCount 3 is not a double click.
        /// </summary>
        public bool IsDoubleClick => ClicksCount == 2;

        public bool IsLeftButtonDoubleClick => IsForLeftButton && IsDoubleClick;

        public bool IsRightButtonDoubleClick => IsForRightButton && IsDoubleClick;

        MouseButtonInputEvent(InputEventType eventType, MouseButton button, double x, double y, int clicksCount)
            : base(eventType)
        {
            Button      = button; 
            X           = x;
            Y           = y; 
            ClicksCount = clicksCount; 
        }

        public override bool TryDispatch(object obj)
        {
            // Each event type accepts only its own handler interface, so a MouseUp is never
            // offered to a down-only handler. An object lacking the interface gives false.
            switch (Type)
            {
                case InputEventType.MouseDown:
                    return obj is IMouseButtonDownInputHandler && ((IMouseButtonDownInputHandler)obj).MouseButtonDown(this);
                case InputEventType.MouseUp:
                    return obj is IMouseButtonUpInputHandler && ((IMouseButtonUpInputHandler)obj).MouseButtonUp(this);

                default:
                    return false;
            }
        }

        public override bool Dispatch(IInputHandler inputHandler)
        {
            switch (Type)
            {
                case InputEventType.MouseDown:
                    return inputHandler.MouseButtonDown(this);

                case InputEventType.MouseUp:
                    return inputHandler.MouseButtonUp(this);

                default:
                    return false;
            }
        }
    }
}
