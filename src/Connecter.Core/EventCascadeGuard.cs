/*
 * Keeps a nesting count that lets code see whether some guarded operation is in progress and skip
 * itself. ActivateFor and ActivateForAsync raise the count for the length of an action and lower
 * it in a finally block, so an exception cannot leave the guard stuck active. Guard and GuardAsync
 * run an action only while the count is zero. The GuardAndActivate variants combine the two: they
 * skip the action if the guard is already active, and otherwise run it with the guard held.
 */
using System;
using System.Threading.Tasks;

namespace Connecter
{
    public class EventCascadeGuard
    {
        /// <summary>
        /// Activations stack, so two Activate calls need two Deactivate calls before this returns
        /// false.
        /// </summary>
        public bool IsActive { get { return mCount > 0; } }

        /// <summary>
        /// The caller must pair this with Deactivate. Unlike ActivateFor, nothing lowers the count
        /// if code in between throws.
        /// </summary>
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
                Decrement();

                // whenDone runs after the decrement, so inside it IsActive reflects only outer
                // activations. It also runs when the action throws.
                if (whenDone != null)
                    whenDone();
            }
        }

        public T ActivateFor<T>(Func<T> action, Action whenDone = null)
        {
            Increment();

            try
            {
                return action();
            }
            finally
            {
                Decrement();

                if (whenDone != null)
                    whenDone();
            }
        }

        public async Task ActivateForAsync(
            Func<Task> asyncAction,
            bool continueOnCapturedContext = false,
            Action whenDone = null)
        {
            Increment();

            try
            {
                // With the default false, the decrement and whenDone after this await may run on a
                // thread-pool thread rather than the caller's context.
                await asyncAction()
                    .ConfigureAwait(continueOnCapturedContext);
            }
            finally
            {
                Decrement();

                if (whenDone != null)
                    whenDone();
            }
        }

        public async Task<T> ActivateForAsync<T>(
            Func<Task<T>> asyncAction,
            bool continueOnCapturedContext = false,
            Action whenDone = null)
        {
            Increment();

            try
            {
                return await asyncAction()
                    .ConfigureAwait(continueOnCapturedContext);
            }
            finally
            {
                Decrement();

                if (whenDone != null)
                    whenDone();
            }
        }

        public void Guard(Action action)
        {
            // A skipped action is dropped, not queued, and the call returns normally.
            if (IsActive)
                return;

            action();
        }

        public async Task GuardAsync(
            Func<Task> action,
            bool continueOnCapturedContext = false)
        {
            if (IsActive)
                return;

            await action()
                .ConfigureAwait(continueOnCapturedContext);
        }

        public void GuardAndActivate(Action action, Action whenDone = null)
        {
            Guard(() => ActivateFor(action, whenDone));
        }

        public Task GuardAndActivateAsync(
            Func<Task> asyncAction,
            bool continueOnCapturedContext = false,
            Action whenDone = null)
        {
            // The IsActive check happens synchronously before asyncAction starts. The outer await
            // always uses ConfigureAwait(false), and continueOnCapturedContext only affects the
            // await on asyncAction.
            return GuardAsync(async () => await ActivateForAsync(asyncAction, continueOnCapturedContext, whenDone).ConfigureAwait(false), false);
        }

        private void Increment()
        {
            // ReSharper disable once NonAtomicCompoundOperator
            mCount++;
        }

        private void Decrement()
        {
            // ReSharper disable once NonAtomicCompoundOperator
            mCount--;
        }

        // Data:

        private int mCount;
    }
}
