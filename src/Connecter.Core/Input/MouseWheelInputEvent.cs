/*
 * Represents a mouse wheel step with a signed Delta, created by Create and dispatched to
 * MouseWheel handlers like the other input events. Split turns one event into several equal
 * events.
 */
using System;
using System.Collections.Generic;

namespace Connecter.Input
{
    public class MouseWheelInputEvent : InputEvent
    {
        public static MouseWheelInputEvent Create(int delta)
        {
            return new MouseWheelInputEvent(InputEventType.MouseWheel, delta);
        }

        public int Delta { get; private set; }

        MouseWheelInputEvent(InputEventType type, int delta)
            : base(type)
        {
            Delta = delta;
        }

        /// <summary>
        /// Splits an input event into several events. 
        /// This allows the simulation of several mouse wheel forwards or backwards
        /// </summary>
        public IEnumerable<MouseWheelInputEvent> Split(int slicesCount)
        {
            var slices = new List<MouseWheelInputEvent>(); 
            
            // Each slice gets Delta divided by slicesCount, rounded up, so the slices can sum to
            // more than Delta. For example, 120 over 3 gives three slices of 40, but 100 over 3
            // gives three slices of 34, a total of 102.
            int newDelta = (int) Math.Ceiling((double) Delta / slicesCount);
            
            // Ceiling may return zero for small negative deltas

            if (newDelta == 0)
            {
                // For example, Delta -1 over 3 slices: -0.33 rounds up to 0, so each slice becomes
                // -1.
                newDelta = Delta < 0 ? -1 : 1;
            }

            for (int i = 0; i < slicesCount; i++)
            {
                slices.Add(new MouseWheelInputEvent(InputEventType.MouseWheel, newDelta)); 
            }

            return slices; 
        }

        public override bool TryDispatch(object obj)
        {
            return obj is IMouseWheelInputHandler && ((IMouseWheelInputHandler)obj).MouseWheel(this);
        }

        public override bool Dispatch(IInputHandler inputHandler)
        {
            return inputHandler.MouseWheel(this);
        }
    }
}
