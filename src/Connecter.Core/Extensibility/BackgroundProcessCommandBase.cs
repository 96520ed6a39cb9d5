/*
 * Base for background-process commands. Subclasses supply GetStatus and Execute. The base keeps a
 * RequiresRefresh event that can be subscribed from any thread without a lock and is raised
 * through RaiseRequiresRefresh. The command type defaults to ElementType.Emtpy and the ordering
 * priority to 0.0.
 */
using Connecter.Model;
using System;
using System.Threading;

namespace Connecter.Extensibility
{
    public abstract class BackgroundProcessCommandBase : IBackgroundProcessCommand
    {
        private EventHandler mEventHandler;
        public abstract CommandStatus GetStatus();
        public abstract void Execute();

        public virtual ElementType CommandType { get { return ElementType.Emtpy; } }

        protected BackgroundProcessCommandBase()
        {
        }

        // IOrderable
        public virtual double OrderingPriority { get { return 0.0; } }

        public event EventHandler RequiresRefresh
        {
            add
            {
                // This is a compare-and-swap loop. A combined delegate is built from the snapshot
                // and stored only if the field still holds that snapshot. If another thread
                // changed the field in between, the loop retries with the newer value, so no
                // subscription is lost.
                EventHandler prevHandler;
                EventHandler currHandler = mEventHandler;
                do
                {
                    prevHandler = currHandler;
                    EventHandler newHandler = (EventHandler) Delegate.Combine(prevHandler, value);
                    currHandler = Interlocked.CompareExchange(ref mEventHandler, newHandler, prevHandler);
                } while (currHandler != prevHandler);
            }
            remove
            {
                EventHandler prevHandler;
                EventHandler currHandler = mEventHandler;
                do
                {
                    prevHandler = currHandler;
                    // This mirrors add. Removing a handler that was never added leaves the
                    // delegate unchanged and the loop ends after one pass.
                    EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
                    currHandler = Interlocked.CompareExchange(ref mEventHandler, newHandler, prevHandler);
                } while (currHandler != prevHandler);
            }
        }

        protected void RaiseRequiresRefresh()
        {
            // Copying the field to a local first means the null check and the invoke see the same
            // delegate, even if another thread unsubscribes the last handler in between.
            var eventHandler = mEventHandler;
            if (eventHandler != null)
                eventHandler(this, EventArgs.Empty);
        }
    }
}
