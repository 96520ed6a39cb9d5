/*
 * Queues input events and plain actions on a thread-safe blocking queue, and runs them one at a
 * time on whichever thread calls ConsumeEvents, handing each to the stored input handler. Invoke
 * wraps an action as an event whose Dispatch simply runs it, so actions and input events share one
 * order. ConsumeEvents blocks until Stop is called and the queue has drained.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Connecter.Input;
using Connecter.Services;

namespace Connecter.ViewModels.PreviewsPanel
{
    internal class InputEventHelper : IDispatcher
    {
        private readonly IInputHandler mEventHandler;
        private readonly BlockingCollection<InputEvent> mEventsQueue;

        public InputEventHelper(IInputHandler eventHandler)
        {
            mEventHandler = eventHandler;
            mEventsQueue = new BlockingCollection<InputEvent>();
        }

        public void Invoke(System.Action action)
        {
            Add(new DispatchMethodInputEvent(action));
        }

        public void Add(InputEvent evnt)
        {
            mEventsQueue.Add(evnt);
        }

        public void AddRange(IEnumerable<InputEvent> evnts)
        {
            foreach (var evnt in evnts)
            {
                mEventsQueue.Add(evnt);
            }
        }

        public void ConsumeEvents()
        {
            // GetConsumingEnumerable blocks while the queue is empty; the loop ends only once
            // CompleteAdding has been called and every remaining item has been taken.
            foreach (var evnt in mEventsQueue.GetConsumingEnumerable())
            {
                evnt.Dispatch(mEventHandler);
            }
        }

        public void Stop()
        {
            // After CompleteAdding, further Add calls on a BlockingCollection throw
            // InvalidOperationException.
            mEventsQueue.CompleteAdding();
        }
    }

    internal class DispatchMethodInputEvent : InputEvent
    {
        private readonly System.Action mAction;

        /// <summary>
        /// Uses InputEventType.None because this event only carries an action; Dispatch ignores the
        /// handler and always reports success.
        /// </summary>
        public DispatchMethodInputEvent(System.Action action) : base(InputEventType.None)
        {
            mAction = action;
        }

        public override bool Dispatch(IInputHandler inputHandler)
        {
            mAction.Invoke();
            return true;
        }
    }
}
