/*
 * Wraps a task with two cancellation sources. The task's own code observes one through
 * CancellationToken, and the other is passed to every continuation registered here so that pending
 * continuations can be dropped. The expected order is AttachTo, then optionally CaptureContext,
 * then the ITaskContinuation methods, each of which registers on the attached task with the
 * scheduler chosen at that moment. CancelTask signals the task and, when asked, the continuations.
 * WhenDone treats a task that completed after cancellation was requested as cancelled. The generic
 * class repeats all of this for tasks with a result.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter
{

    public class TaskMonitor : ITaskMonitor, ITaskContinuation
    {
        private readonly CancellationTokenSource mTokenSource;
        private readonly CancellationToken mToken;
        private readonly CancellationTokenSource mContinuationTokenSource;
        /// <summary>
        /// Read when each continuation is registered, so CaptureContext affects only continuations
        /// added after it.
        /// </summary>
        private TaskScheduler mContinuationsScheduler;
        private Task mTask;
        /// <summary>
        /// Kept so WhenDone can call the cancel handler itself. It is read when the WhenDone
        /// continuation runs, so OnCanceled may be called before or after WhenDone.
        /// </summary>
        private Action mOnCancelled;

        public CancellationToken CancellationToken
        {
            get { return this.mToken; }
        }

        public TaskMonitor()
        {
            this.mTokenSource = new CancellationTokenSource();
            this.mToken = this.mTokenSource.Token;
            this.mContinuationTokenSource = new CancellationTokenSource();

            this.mContinuationsScheduler = TaskScheduler.Default;
        }

        /// <summary>
        /// Must come before any ITaskContinuation method, since those dereference mTask. Calling it
        /// again changes the target only for later registrations.
        /// </summary>
        public ITaskMonitor AttachTo(Task task)
        {
            this.mTask = task;

            return this;
        }

        public ITaskContinuation CaptureContext()
        {
            this.mContinuationsScheduler = TaskSchedulerService.GetSchedulerFromCurrentSynchronizationContext();

            return this;
        }

        public void CancelTask(TaskMonitorCancellationOptions option = TaskMonitorCancellationOptions.None)
        {
            // The continuation source is cancelled before the task's source, so continuations
            // registered here are already cancelled when code watching mToken reacts. A second
            // call has no further effect on tokens that are already cancelled.
            if (option.HasFlag(TaskMonitorCancellationOptions.CancelContinuations))
            {
                this.mContinuationTokenSource.Cancel();
            }

            this.mTokenSource.Cancel();
        }

        ITaskContinuation ITaskContinuation.OnError(Action<Exception> action)
        {
            this.mTask.OnError(action, this.mContinuationTokenSource.Token, this.mContinuationsScheduler);

            return this;
        }

        ITaskContinuation ITaskContinuation.OnCanceled(Action action)
        {
            this.mOnCancelled = action;
            this.mTask.OnCanceled(action, this.mContinuationTokenSource.Token, this.mContinuationsScheduler);

            return this;
        }

        ITaskContinuation ITaskContinuation.WhenDone(Action action)
        {
            // Even when the task itself ran to completion, a cancellation request made while it
            // ran sends control to the cancel handler; with no handler registered, neither
            // callback runs.
            this.mTask.WhenDone(() => {
                if (this.mToken.IsCancellationRequested) {
                    if (this.mOnCancelled != null) {
                        this.mOnCancelled();
                    }
                }
                else {
                    action();
                }
            }, this.mContinuationTokenSource.Token, this.mContinuationsScheduler);

            return this;
        }

        ITaskContinuation ITaskContinuation.WhenFinishes(Action<Task> action)
        {
            this.mTask.WhenFinishes(action, this.mContinuationTokenSource.Token, this.mContinuationsScheduler);

            return this;
        }
    }

    /// <summary>
    /// Same as TaskMonitor, for tasks that produce a TResult.
    /// </summary>
    public class TaskMonitor<TResult> : ITaskMonitor<TResult>, ITaskContinuation<TResult>
    {
        private readonly CancellationTokenSource mTokenSource;
        private readonly CancellationToken mToken;
        private readonly CancellationTokenSource mContinuationTokenSource;
        private TaskScheduler mContinuationsScheduler;
        private Task<TResult> mTask;
        private Action mOnCancelled;

        public CancellationToken CancellationToken
        {
            get { return this.mToken; }
        }

        public TaskMonitor() 
        {
            this.mTokenSource = new CancellationTokenSource();
            this.mToken = this.mTokenSource.Token;
            this.mContinuationTokenSource = new CancellationTokenSource();

            this.mContinuationsScheduler = TaskScheduler.Default;
        }

        public ITaskMonitor<TResult> AttachTo(Task<TResult> task)
        {
            this.mTask = task;

            return this;
        }

        public ITaskContinuation<TResult> CaptureContext()
        {
            this.mContinuationsScheduler = TaskSchedulerService.GetSchedulerFromCurrentSynchronizationContext();

            return this;
        }

        public void CancelTask(TaskMonitorCancellationOptions option = TaskMonitorCancellationOptions.None)
        {
            if (option.HasFlag(TaskMonitorCancellationOptions.CancelContinuations))
            {
                this.mContinuationTokenSource.Cancel();
            }

            this.mTokenSource.Cancel();
        }

        ITaskContinuation<TResult> ITaskContinuation<TResult>.OnError(Action<Exception> action)
        {
            this.mTask.OnError(action, this.mContinuationTokenSource.Token, this.mContinuationsScheduler);

            return this;
        }

        ITaskContinuation<TResult> ITaskContinuation<TResult>.OnCanceled(Action action)
        {
            this.mOnCancelled = action;
            this.mTask.OnCanceled(action, this.mContinuationTokenSource.Token, this.mContinuationsScheduler);

            return this;
        }

        ITaskContinuation<TResult> ITaskContinuation<TResult>.WhenDone(Action<TResult> action)
        {
            // The result is passed to action only when no cancellation was requested on mToken.
            this.mTask.WhenDone(result => {
                if (this.mToken.IsCancellationRequested) {
                    if (this.mOnCancelled != null) {
                        this.mOnCancelled();
                    }
                }
                else {
                    action(result);
                }
            }, this.mContinuationTokenSource.Token, this.mContinuationsScheduler);

            return this;
        }

        ITaskContinuation<TResult> ITaskContinuation<TResult>.WhenFinishes(Action<Task<TResult>> action)
        {
            this.mTask.WhenFinishes(action, this.mContinuationTokenSource.Token, this.mContinuationsScheduler);

            return this;
        }
    }
}
