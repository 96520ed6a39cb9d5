using System;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter
{
    /// <summary>
    /// This class is not ment to be used outside, it is only here to simplify some operations
    /// in a fluent way and hide all the task continuation logic from the extenstion methods of the task itself.
    /// </summary>
    public class TaskContext
    {
        private readonly Task mTask;
        private readonly CancellationToken mCancellation;
        private readonly TaskScheduler mTaskScheduler;
        /// <summary>
        /// Kept so WhenDone can run the cancel action when the context token is canceled but the
        /// task itself ran to completion.
        /// </summary>
        private Action mOnCanceled;

        public TaskContext(Task task, TaskScheduler scheduler, CancellationToken cancellation)
        {
            mTask = task;
            mCancellation = cancellation;
            mTaskScheduler = scheduler;
        }

        /// <summary>
        /// Sets the action to be performed when the task faults.
        /// </summary>
        /// <param name="action">Action to perform with the exception of the task.</param>
        /// <returns>The TaskContext on which this method is being performed.</returns>
        public TaskContext OnError(Action<Exception> action)
        {
            // The continuation uses the scheduler given at construction, so with a captured UI
            // context the action runs on that thread.
            mTask.OnError(action, mTaskScheduler);
            return this;
        }

        /// <summary>
        /// Sets the way that task cancelation will be handled.
        /// </summary>
        /// <param name="action">Action to be invoked the resulting task will be canceled.</param>
        public TaskContext OnCanceled(System.Action action)
        {
            // Store before registering, because a later WhenDone needs this action; registrations
            // made earlier did not see it.
            mOnCanceled = action;
            mTask.OnCanceled(action, mTaskScheduler);
            return this;
        }

        /// <summary>
        /// Sets a code to be performed after this task finished successfuly.
        /// </summary>
        /// <param name="action">Action to perform after the task is done.</param>
        /// <returns>The TaskContext on which this method is being performed.</returns>
        public TaskContext WhenDone(Action action)
        {
            mTask.ContinueWith(t =>
            {
                // The token is read when the continuation runs; a task that completed normally
                // after cancel is treated as canceled, and the success action is skipped.
                if(mCancellation.IsCancellationRequested)
                {
                    InvokeOnCancelAction();
                }
                else
                {
                    action();
                }
                
            }, CancellationToken.None,
                TaskContinuationOptions.OnlyOnRanToCompletion,
                mTaskScheduler);
            return this;
        }

        /// <summary>
        /// Sets a code to be performed every time this task is done.
        /// </summary>
        /// <param name="action">Action to perform after the task is done.</param>
        /// <returns>The TaskContext on which this method is being performed.</returns>
        public TaskContext WhenFinishes(Action<Task> action)
        {
            // Runs after success, fault or cancel alike; with CancellationToken.None it is never
            // skipped.
            mTask.WhenFinishes(t => action(t), CancellationToken.None, mTaskScheduler);
            return this;
        }

        /// <summary>
        /// Sets a code to be performed every time this task is done.
        /// </summary>
        /// <param name="action">Action to perform after the task is done.</param>
        /// <returns>The TaskContext on which this method is being performed.</returns>
        public TaskContext WhenFinishes(Action action)
        {
            mTask.WhenFinishes(t => action(), CancellationToken.None, mTaskScheduler);
            return this;
        }

        /// <summary>
        /// Returns the task on which this object is based.
        /// </summary>
        public Task GetTask()
        {
            return mTask;
        }

        /// <summary>
        /// invokes the action, if any, that been set as action on canceled method.
        /// </summary>
        private void InvokeOnCancelAction()
        {
            if(mOnCanceled != null)
            {
                mOnCanceled();
            }
        }
    }

    /// <summary>
    /// This class is not ment to be used outside, it is only here to simplify some operations
    /// in a fluent way and hide all the task continuation logic from the extenstion methods of the task itself.
    /// </summary>
    public class TaskContext<TResult>
    {
        /// <summary>
        /// Same roles as in the non-generic TaskContext; the success action also gets the task's
        /// result.
        /// </summary>
        private readonly Task<TResult> mTask;
        private readonly CancellationToken mCancellation;
        private readonly TaskScheduler mTaskScheduler;
        private Action mOnCanceled;

        public TaskContext(Task<TResult> task, TaskScheduler scheduler, CancellationToken cancellation)
        {
            mTask = task;
            mTaskScheduler = scheduler;
            mCancellation = cancellation;
        }

        /// <summary>
        /// Sets the action to be performed when the task faults.
        /// </summary>
        /// <param name="action">Action to perform with the exception of the task.</param>
        /// <returns>The TaskContext on which this method is being performed.</returns>
        public TaskContext<TResult> OnError(Action<Exception> action)
        {
            mTask.OnError(action, mTaskScheduler);
            return this;
        }

        /// <summary>
        /// Sets the way that task cancelation will be handled.
        /// </summary>
        /// <param name="action">Action to be invoked the resulting task will be canceled.</param>
        public TaskContext<TResult> OnCanceled(System.Action action)
        {
            mOnCanceled = action;
            mTask.OnCanceled(action, mTaskScheduler);
            return this;
        }

        /// <summary>
        /// Sets a code to be performed after this task finished successfuly.
        /// </summary>
        /// <param name="action">Action to perform after the task is done.</param>
        /// <returns>The TaskContext on which this method is being performed.</returns>
        public TaskContext<TResult> WhenDone(Action<TResult> action)
        {
            // The token is read when the continuation runs; a task that completed normally
            // after cancel is treated as canceled, and the success action is skipped.
            mTask.ContinueWith(t =>
            {
                if(mCancellation.IsCancellationRequested)
                {
                    InvokeOnCancelAction();
                }
                else
                {
                    // Result is safe to read here because the continuation runs only after the
                    // task ran to completion.
                    action(t.Result);
                }
            }, CancellationToken.None,
             TaskContinuationOptions.OnlyOnRanToCompletion,
             mTaskScheduler);
            return this;
        }

        /// <summary>
        /// Sets a code to be performed every time this task is done.
        /// </summary>
        /// <param name="action">Action to perform after the task is done.</param>
        /// <returns>The TaskContext on which this method is being performed.</returns>
        public TaskContext<TResult> WhenFinishes(Action<Task<TResult>> action)
        {
            mTask.WhenFinishes(t => action(t), CancellationToken.None, mTaskScheduler);
            return this;
        }

        /// <summary>
        /// Sets a code to be performed every time this task is done.
        /// </summary>
        /// <param name="action">Action to perform after the task is done.</param>
        /// <returns>The TaskContext on which this method is being performed.</returns>
        public TaskContext<TResult> WhenFinishes(Action action)
        {
            mTask.WhenFinishes(t => action(), CancellationToken.None, mTaskScheduler);
            return this;
        }

        /// <summary>
        /// Returns the task on which this object is based.
        /// </summary>
        public Task<TResult> GetTask()
        {
            return mTask;
        }


        /// <summary>
        /// invokes the action, if any, that been set as action on canceled method.
        /// </summary>
        private void InvokeOnCancelAction()
        {
            if(mOnCanceled != null)
            {
                mOnCanceled();
            }
        }
    }
}
