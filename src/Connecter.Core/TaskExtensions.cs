using System;
using System.Threading;
using System.Threading.Tasks;
using sybelio.Diagnostics;

namespace Connecter
{
    /// <summary>
    /// This class extends the <see cref="Task" /> and <see cref="Task{TResute}" /> classes
    /// in a way that continuation logic will expesse itself as a fluent API.
    /// </summary>
    public static class TaskExtensions
    {
        /// <summary>
        /// Runs the <see cref="Action" /> inside the specified TaskFactory.
        /// Any exception thrown by the action is logged with the given error message.
        /// </summary>
        public static Task StartNewWithErrorLogging(this TaskFactory factory, Action action, string errorMessage)
        {
            // The task returned is the original one, not the logging continuation, so callers
            // still see its fault.
            var task = factory.StartNew(action);
            return task.OnError(ex => Log.Error(ex, errorMessage), TaskScheduler.Default);
        }

        /// <summary>
        /// Sets the custom error handling method of this task; the action runs on the default
        /// (thread pool) scheduler, as StartNewWithErrorLogging's does.
        /// </summary>
        public static Task OnError(this Task task, Action<Exception> onError)
        {
            return task.OnError(onError, TaskScheduler.Default);
        }

        /// <summary>
        /// Sets the custom error handling method of this task with default cancellation token.
        /// </summary>
        /// <param name="task">The task for which the error action will be applied.</param>
        /// <param name="onError">The action to perform when exception was thrown.</param>
        /// <param name="scheduler">The scheduler on which the action will be executed.</param>
        public static Task OnError(this Task task, Action<Exception> onError, TaskScheduler scheduler)
        {
            // Only the single inner exception is passed when the aggregate wraps one, per
            // UnwrapAggregateException.
            task.ContinueWith(t => onError(ExceptionExtensions.UnwrapAggregateException(t.Exception)),
                CancellationToken.None,
                TaskContinuationOptions.OnlyOnFaulted,
                scheduler);
            // Returns the original task for chaining; the continuation is not awaited and its own
            // errors are unobserved.
            return task;
        }

        /// <summary>
        /// Sets the custom error handling method of this task.
        /// </summary>
        /// <param name="task">The task for which the error action will be applied.</param>
        /// <param name="onError">The action to perform when exception was thrown.</param>
        /// <param name="scheduler">The scheduler on which the action will be executed.</param>
        public static Task OnError(this Task task, Action<Exception> onError, CancellationToken cancellation, TaskScheduler scheduler)
        {
            // If the token is canceled before the task faults, the error action never runs.
            task.ContinueWith(t => onError(ExceptionExtensions.UnwrapAggregateException(t.Exception)),
                cancellation,
                TaskContinuationOptions.OnlyOnFaulted,
                scheduler);
            return task;
        }

        /// <summary>
        /// Sets the custom error handling method of this task.
        /// </summary>
        /// <param name="task">The task for which the error action will be applied.</param>
        /// <param name="onError">The action to perform when exception was thrown.</param>
        /// <param name="scheduler">The scheduler on which the action will be executed.</param>
        public static Task<TResult> OnError<TResult>(this Task<TResult> task, Action<Exception> onError, TaskScheduler scheduler)
        {
            // Same as the non-generic overload; returns the typed task so the result stays
            // available further along the chain.
            task.ContinueWith(t => onError(ExceptionExtensions.UnwrapAggregateException(t.Exception)),
                CancellationToken.None,
                TaskContinuationOptions.OnlyOnFaulted,
                scheduler);
            return task;
        }

        /// <summary>
        /// Sets the code to be executed when this task is cancelled.
        /// </summary>
        /// <param name="task">The task for which the cancel action will be applied.</param>
        /// <param name="onCancelled">The action to perform when the task was cancelled.</param>
        /// <param name="scheduler">The scheduler on which the action will be executed.</param>
        public static Task OnCanceled(this Task task, Action onCancelled, TaskScheduler scheduler)
        {
            // Runs only when the task ends canceled; a fault or a normal finish skips it.
            task.ContinueWith(t => onCancelled(),
                CancellationToken.None,
                TaskContinuationOptions.OnlyOnCanceled,
                scheduler);
            return task;
        }

        /// <summary>
        /// Sets the code to be executed when this task is cancelled.
        /// </summary>
        /// <param name="task">The task for which the cancel action will be applied.</param>
        /// <param name="onCancelled">The action to perform when the task was cancelled.</param>
        /// <param name="scheduler">The scheduler on which the action will be executed.</param>
        public static Task OnCanceled(this Task task, Action onCancelled, CancellationToken cancellation, TaskScheduler scheduler)
        {
            // The token cancels this handler itself, not the watched task.
            task.ContinueWith(t => onCancelled(),
                cancellation,
                TaskContinuationOptions.OnlyOnCanceled,
                scheduler);
            return task;
        }

        /// <summary>
        /// Sets the code to be executed when this task is cancelled.
        /// </summary>
        /// <param name="task">The task for which the cancel action will be applied.</param>
        /// <param name="onCancelled">The action to perform when the task was cancelled.</param>
        /// <param name="scheduler">The scheduler on which the action will be executed.</param>
        public static Task<TResult> OnCanceled<TResult>(this Task<TResult> task, Action onCancelled, TaskScheduler scheduler)
        {
            // Typed return keeps a fluent chain on Task<TResult>.
            task.ContinueWith(t => onCancelled(),
                CancellationToken.None,
                TaskContinuationOptions.OnlyOnCanceled,
                scheduler);
            return task;
        }

        /// <summary>
        /// Sets the code to be executed when this task is done with default cancellation token.
        /// </summary>
        /// <param name="task">The task for which the error action will be applied.</param>
        /// <param name="whenDone">The action to be performed when this task successfuly finished.</param>
        /// <param name="scheduler">The scheduler on which the action will be executed.</param>
        public static Task WhenDone(this Task task, Action whenDone, TaskScheduler scheduler)
        {
            // Runs only on normal completion; a faulted task goes to OnError and a canceled one to
            // OnCanceled instead.
            task.ContinueWith(t => whenDone(),
                CancellationToken.None,
                TaskContinuationOptions.OnlyOnRanToCompletion,
                scheduler);
            return task;
        }

        /// <summary>
        /// Sets the code to be executed when this task is done.
        /// </summary>
        /// <param name="task">The task for which the error action will be applied.</param>
        /// <param name="whenDone">The action to be performed when this task successfuly finished.</param>
        /// <param name="scheduler">The scheduler on which the action will be executed.</param>
        public static Task WhenDone(this Task task, Action whenDone, CancellationToken cancellation, TaskScheduler scheduler)
        {
            // A canceled token drops the success action even if the task completes normally.
            task.ContinueWith(t => whenDone(),
                cancellation,
                TaskContinuationOptions.OnlyOnRanToCompletion,
                scheduler);
            return task;
        }

        /// <summary>
        /// Sets the code to be executed when this task is done with default cancellation token.
        /// </summary>
        /// <param name="task">The task for which the error action will be applied.</param>
        /// <param name="whenDone">The action to be performed when this task successfuly finished.</param>
        /// <param name="scheduler">The scheduler on which the action will be executed.</param>
        public static Task<TResult> WhenDone<TResult>(this Task<TResult> task, Action<TResult> whenDone, TaskScheduler scheduler)
        {
            // Result is read only after RanToCompletion, so it never throws here.
            task.ContinueWith(t => whenDone(t.Result),
                CancellationToken.None,
                TaskContinuationOptions.OnlyOnRanToCompletion,
                scheduler);
            return task;
        }

        /// <summary>
        /// Sets the code to be executed when this task is done.
        /// </summary>
        /// <param name="task">The task for which the error action will be applied.</param>
        /// <param name="whenDone">The action to be performed when this task successfuly finished.</param>
        /// <param name="scheduler">The scheduler on which the action will be executed.</param>
        public static Task<TResult> WhenDone<TResult>(this Task<TResult> task, Action<TResult> whenDone, CancellationToken cancellation, TaskScheduler scheduler)
        {
            // Same as above, but the token can drop the success action before it runs.
            task.ContinueWith(t => whenDone(t.Result),
                cancellation,
                TaskContinuationOptions.OnlyOnRanToCompletion,
                scheduler);
            return task;
        }

        /// <summary>
        /// Sets the code to be executed every time this task is finished with default cancellation token.
        /// </summary>
        /// <param name="task">The task for which the that will be waited for.</param>
        /// <param name="whenDone">The action to be performed when this task is finished.</param>
        /// <param name="scheduler">The scheduler on which the action will be executed.</param>
        public static Task WhenFinishes(this Task task, Action<Task> whenDone, TaskScheduler scheduler)
        {
            // Default token, so the action always runs whatever the outcome.
            return WhenFinishes(task, whenDone, CancellationToken.None, scheduler);
        }

        /// <summary>
        /// Sets the code to be executed every time this task is finished.
        /// </summary>
        /// <param name="task">The task for which the that will be waited for.</param>
        /// <param name="whenDone">The action to be performed when this task is finished.</param>
        /// <param name="scheduler">The scheduler on which the action will be executed.</param>
        public static Task WhenFinishes(this Task task, Action<Task> whenDone, CancellationToken cancellation, TaskScheduler scheduler)
        {
            // TaskContinuationOptions.None runs for success, fault and cancel; the action gets the
            // task to check its status.
            task.ContinueWith(t => whenDone(t),
                cancellation,
                TaskContinuationOptions.None,
                scheduler);
            return task;
        }

        /// <summary>
        /// Sets the code to be executed every time this task is finished.
        /// </summary>
        /// <param name="task">The task for which the that will be waited for.</param>
        /// <param name="whenDone">The action to be performed when this task is finished.</param>
        /// <param name="scheduler">The scheduler on which the action will be executed.</param>
        public static Task WhenFinishes(this Task task, Action whenDone, CancellationToken cancellation, TaskScheduler scheduler)
        {
            // The action gets no task, so it cannot tell which outcome occurred.
            task.ContinueWith(t => whenDone(),
                cancellation,
                TaskContinuationOptions.None,
                scheduler);
            return task;
        }

        /// <summary>
        /// Sets the code to be executed every time this task is finished with default cancellation token.
        /// </summary>
        /// <param name="task">The task for which the that will be waited for.</param>
        /// <param name="whenDone">The action to be performed when this task is finished.</param>
        /// <param name="scheduler">The scheduler on which the action will be executed.</param>
        public static Task<TResult> WhenFinishes<TResult>(this Task<TResult> task, Action<Task<TResult>> whenDone, TaskScheduler scheduler)
        {
            // Delegates to the token overload with CancellationToken.None.
            return WhenFinishes(task, whenDone, CancellationToken.None, scheduler);
        }

        /// <summary>
        /// Sets the code to be executed every time this task is finished.
        /// </summary>
        /// <param name="task">The task for which the that will be waited for.</param>
        /// <param name="whenDone">The action to be performed when this task is finished.</param>
        /// <param name="scheduler">The scheduler on which the action will be executed.</param>
        public static Task<TResult> WhenFinishes<TResult>(this Task<TResult> task, Action<Task<TResult>> whenDone, CancellationToken cancellation, TaskScheduler scheduler)
        {
            // The action receives the typed task; reading Result on a faulted one would throw.
            task.ContinueWith(t => whenDone(t),
                cancellation,
                TaskContinuationOptions.None,
                scheduler);
            return task;
        }

        /// <summary>
        /// This method will wrap the task in a <see cref="TaskContext" /> object.
        /// From this point on all actions are performend on the current synchronization context / task scheduler.
        /// </summary>
        /// <param name="task">The task to wrap with task context.</param>
        public static TaskContext CaptureContext(this Task task)
        {
            // The scheduler is taken now, on the calling thread, not when continuations run;
            // calling this from a pool thread gives the default scheduler.
            return new TaskContext(task, TaskSchedulerService.GetSchedulerFromCurrentSynchronizationContext(), CancellationToken.None);
        }

        /// <summary>
        /// This method will wrap the task in a <see cref="TaskContext" /> object.
        /// From this point on all actions are performend on the current synchronization context / task scheduler.
        /// </summary>
        /// <param name="task">The task to wrap with task context.</param>
        public static TaskContext CaptureContext(this Task task, CancellationToken cancellation)
        {
            // The token is what TaskContext checks in WhenDone to choose the cancel path.
            return new TaskContext(task, TaskSchedulerService.GetSchedulerFromCurrentSynchronizationContext(), cancellation);
        }

        /// <summary>
        /// This method will wrap the task in a <see cref="TaskContext{TResult}" /> object.
        /// From this point on all actions are performend on the current synchronization context / task scheduler.
        /// </summary>
        /// <param name="task">The task to wrap with task context.</param>
        public static TaskContext<TResult> CaptureContext<TResult>(this Task<TResult> task)
        {
            // Same capture rule as the non-generic overload.
            return new TaskContext<TResult>(task, TaskSchedulerService.GetSchedulerFromCurrentSynchronizationContext(), CancellationToken.None);
        }

        /// <summary>
        /// This method will wrap the task in a <see cref="TaskContext{TResult}" /> object.
        /// From this point on all actions are performend on the current synchronization context / task scheduler.
        /// </summary>
        /// <param name="task">The task to wrap with task context.</param>
        public static TaskContext<TResult> CaptureContext<TResult>(this Task<TResult> task, CancellationToken cancellation)
        {
            return new TaskContext<TResult>(task, TaskSchedulerService.GetSchedulerFromCurrentSynchronizationContext(), cancellation);
        }

        /// <summary>
        /// This method will wrap the task in a <see cref="TaskContext" /> object, 
        /// and set the continuation scheduler using the given scheduler parameter.
        /// From this point on all actions are performend on the given scheduler.
        /// </summary>
        /// <param name="task">The task to wrap with task context.</param>
        /// <param name="scheduler">The scheduler of a continuation tasks.</param>
        public static TaskContext ContinueOn(this Task task, TaskScheduler scheduler)
        {
            // No capture; the given scheduler is used for every continuation added later.
            return new TaskContext(task, scheduler, CancellationToken.None);
        }

        /// <summary>
        /// This method will wrap the task in a <see cref="TaskContext" /> object, 
        /// and set the continuation scheduler using the given scheduler parameter.
        /// From this point on all actions are performend on the given scheduler.
        /// </summary>
        /// <param name="task">The task to wrap with task context.</param>
        /// <param name="scheduler">The scheduler of a continuation tasks.</param>
        public static TaskContext ContinueOn(this Task task, TaskScheduler scheduler, CancellationToken cancellation)
        {
            return new TaskContext(task, scheduler, cancellation);
        }

        /// <summary>
        /// This method will wrap the task in a <see cref="TaskContext{}" /> object,
        /// and set the continuation scheduler using the given scheduler parameter.
        /// From this point on all actions are performend on the given scheduler.
        /// </summary>
        /// <param name="task">The task to wrap with task context.</param>
        /// <param name="scheduler">The scheduler of a continuation tasks.</param>
        public static TaskContext<TResult> ContinueOn<TResult>(this Task<TResult> task, TaskScheduler scheduler)
        {
            return new TaskContext<TResult>(task, scheduler, CancellationToken.None);
        }

        /// <summary>
        /// This method will wrap the task in a <see cref="TaskContext{}" /> object,
        /// and set the continuation scheduler using the given scheduler parameter.
        /// From this point on all actions are performend on the given scheduler.
        /// </summary>
        /// <param name="task">The task to wrap with task context.</param>
        /// <param name="scheduler">The scheduler of a continuation tasks.</param>
        public static TaskContext<TResult> ContinueOn<TResult>(this Task<TResult> task, TaskScheduler scheduler, CancellationToken cancellation)
        {
            return new TaskContext<TResult>(task, scheduler, cancellation);
        }

        /// <summary>
        /// Returns a <see cref="TaskContext" /> object which continues the work
        /// on the <see cref="TaskScheduler.Default" /> scheduler - this is usefull
        /// when you want to work on a background thread and not on the "UI" thread.
        /// </summary>
        public static TaskContext ContinueOnDefaultContext(this Task task)
        {
            // Uses the thread pool, so continuations never run on the UI thread even when called
            // from it.
            return new TaskContext(task, TaskScheduler.Default, CancellationToken.None);
        }

        /// <summary>
        /// Returns a <see cref="TaskContext" /> object which continues the work
        /// on the <see cref="TaskScheduler.Default" /> scheduler - this is usefull
        /// when you want to work on a background thread and not on the "UI" thread.
        /// </summary>
        public static TaskContext ContinueOnDefaultContext(this Task task, CancellationToken cancellation)
        {
            return new TaskContext(task, TaskScheduler.Default, cancellation);
        }

        /// <summary>
        /// Returns a <see cref="TaskContext{TResult}" /> object which continues the work
        /// on the <see cref="TaskScheduler.Default" /> scheduler - this is usefull
        /// when you want to work on a background thread and not on the "UI" thread.
        /// </summary>
        public static TaskContext<TResult> ContinueOnDefaultContext<TResult>(this Task<TResult> task)
        {
            return new TaskContext<TResult>(task, TaskScheduler.Default, CancellationToken.None);
        }

        /// <summary>
        /// Returns a <see cref="TaskContext{TResult}" /> object which continues the work
        /// on the <see cref="TaskScheduler.Default" /> scheduler - this is usefull
        /// when you want to work on a background thread and not on the "UI" thread.
        /// </summary>
        public static TaskContext<TResult> ContinueOnDefaultContext<TResult>(this Task<TResult> task, CancellationToken cancellation)
        {
            return new TaskContext<TResult>(task, TaskScheduler.Default, cancellation);
        }
    }
}
