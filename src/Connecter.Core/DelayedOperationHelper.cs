/*
 * Runs one action either at once or after a delay, 0.7 seconds by default, keeping a single token
 * source for the pending delay. Starting either kind of run first cancels and disposes any pending
 * delay's token source, and errors from the delay chain are logged on the thread pool.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using sybelio.Diagnostics;

namespace Connecter
{
    public class DelayedOperationHelper
    {

        private readonly TimeSpan mDelay;
        private readonly Action mAction;
        private CancellationTokenSource mTokenSource;


        public DelayedOperationHelper(Action action) : this(TimeSpan.FromSeconds(0.7), action)
        {
        }

        public DelayedOperationHelper(TimeSpan delay, Action action)
        {
            mDelay = delay;
            mAction = action;
        }

        public void StartImmediateOperation()
        {
            CancelDelayedOperation();
            // The action runs synchronously on the caller's thread.
            mAction();
        }

        public void StartDelayedOperation()
        {
            CancelDelayedOperation();

            mTokenSource = new CancellationTokenSource();
            var token = mTokenSource.Token;

            Task.Delay(mDelay, token)
                .CaptureContext(token)
                .OnError(ex =>
                {
                    Task.Run(() =>
                    {
                        Log.Error(ex, "Exception while exectuting operation!");
                    });
                })
                .WhenDone(() =>
                {
                    mAction();
                });
        }

        public void CancelDelayedOperation()
        {
            // With nothing pending this does nothing; clearing the field lets the next call see
            // that no delay is pending.
            if (mTokenSource != null)
            {
                mTokenSource.Cancel();
                mTokenSource.Dispose();
                mTokenSource = null;
            }
        }
    }
}
