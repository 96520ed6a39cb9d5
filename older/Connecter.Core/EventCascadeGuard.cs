/*
 * Counts nested activations so that Guard and GuardAsync skip their work while any activation is
 * open. This lets code suppress the handlers that its own changes would trigger. Activate and
 * Deactivate must be paired; ActivateFor and ActivateForAsync pair them around a call, even when
 * the call throws.
 */
using System;
using System.Threading.Tasks;

namespace Connecter
{
    /// <summary>
    /// Avoid event being called unintentionally from nested calls
    /// </summary>
    public class EventCascadeGuard
    {
        public bool IsActive { get { return mCount > 0; } }

        public void Activate()
        {
            Increment();
        }

        public void Deactivate()
        {
            Decrement();
        }

        public void ActivateFor(Action action, Action whenDone = null)
        {
            Increment();
            try
            {
                action();
            }
            finally
            {
                // The count drops before whenDone runs, so whenDone can itself pass through Guard;
                // whenDone also runs after a failed action.
                Decrement();
                if (whenDone != null) whenDone();
            }
        }

        public async Task ActivateForAsync(Func<Task> asyncAction, Action whenDone = null)
        {
            Increment();
            try
            {
                // Because of ConfigureAwait(false), the decrement and whenDone may run on a
                // thread-pool thread.
                await asyncAction().ConfigureAwait(false);
            }
            finally
            {
                Decrement();
                if (whenDone != null) whenDone();
            }
        }

        public void Guard(Action action)
        {
            if (IsActive) return;
            action();
        }

        public async Task GuardAsync(Func<Task> action)
        {
            if (IsActive) return;
            await action().ConfigureAwait(false);
        }

        private void Increment()
        {
            mCount++;
        }

        private void Decrement()
        {
            mCount--;
        }

        private int mCount;
    }
}
