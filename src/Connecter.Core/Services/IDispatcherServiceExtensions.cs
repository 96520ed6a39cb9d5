/*
 * Queues work on a dispatcher and either returns a Task that finishes when that work finishes, or
 * runs it fire-and-forget at idle priorities. Each Task-returning helper creates a
 * TaskCompletionSource<bool> and queues a delegate through Invoke or BeginInvoke. That delegate
 * then completes the source with success, the caught exception or cancellation, and the bool is
 * returned as a plain Task. The idle helpers only pick SystemIdle or ApplicationIdle priority and
 * forward to BeginInvoke or SendWorkAsync.
 */
namespace Connecter.Services
{
    #region Using Directives

    using System;
    using System.Threading.Tasks;
    using System.Windows.Threading;

    #endregion
    /// <summary>
    /// Helper functions that extend the standard dispatcher functionality.
    /// </summary>
    public static class IDispatcherServiceExtensions
    {
        /// <summary>
        /// Exceptions from action are stored in the returned task instead of escaping the
        /// dispatcher call, so callers see them by awaiting.
        /// </summary>
        public static Task InvokeAsync(this IDispatcher dispatcher, Action action)
        {
            var tcs = new TaskCompletionSource<bool>();
            dispatcher.Invoke(delegate()
            {
                try
                {
                    action.Invoke();
                    tcs.SetResult(true);
                }
                catch (Exception exception)
                {
                    tcs.SetException(exception);
                }
            });
            return tcs.Task;
        }

        /// <summary>
        /// The returned task follows the task that actionAsync produces, not just the dispatch,
        /// completing from the callbacks chained on it.
        /// </summary>
        public static Task InvokeAsync(this IDispatcher dispatcher, Func<Task> actionAsync)
        {
            var tcs = new TaskCompletionSource<bool>();
            dispatcher.Invoke(delegate()
            {
                actionAsync.Invoke()
                    .CaptureContext()
                    .WhenDone(
                        () => { tcs.SetResult(true); })
                    .OnError(ex => tcs.SetException(ex));
            });
            return tcs.Task;
        }

        /// <summary>
        /// Dispatches through BeginInvoke at the given priority; the returned task ends when the
        /// task from asyncAction succeeds or faults.
        /// </summary>
        public static Task SendWorkAsync(
            this IDispatcherService dispatcher,
            Func<Task> asyncAction,
            DispatcherPriority priority = DispatcherPriority.Normal)
        {
            var tokenSource = new TaskCompletionSource<bool>();
            dispatcher.BeginInvoke(
                delegate()
                {
                    asyncAction.Invoke()
                        .CaptureContext()
                        .WhenDone(
                            () => { tokenSource.SetResult(true); })
                        .OnError(ex => tokenSource.SetException(ex));
                },
                priority);
            return tokenSource.Task;
        }

        public static Task SendWorkAsync(
            this IDispatcherService dispatcher,
            Func<System.Threading.CancellationToken, Task> asyncAction,
            System.Threading.CancellationToken cancellation,
            DispatcherPriority priority = DispatcherPriority.Normal)
        {
            var tokenSource = new TaskCompletionSource<bool>();
            dispatcher.BeginInvoke(
                delegate ()
                {
                    // The token is checked when the queued delegate runs, not when it is queued.
                    // If cancellation came first, asyncAction is never invoked and the task ends
                    // canceled.
                    if (cancellation.IsCancellationRequested)
                    {
                        tokenSource.SetCanceled();
                        return;
                    }

                    // The token is passed on so asyncAction can stop midway, and a cancellation it
                    // reports marks the returned task canceled rather than faulted.
                    asyncAction.Invoke(cancellation)
                        .CaptureContext()
                        .WhenDone(
                            () => { tokenSource.SetResult(true); })
                        .OnError(ex => tokenSource.SetException(ex))
                        .OnCanceled(
                            () => { tokenSource.SetCanceled(); });
                },
                priority);
            return tokenSource.Task;
        }

        /// <summary>
        /// Returns nothing to await, so the caller can't tell when or whether action ran.
        /// </summary>
        public static void WhenSystemIdle(this IDispatcherService dispatcher, Action action)
        {
            dispatcher.BeginInvoke(action, DispatcherPriority.SystemIdle);
        }

        public static void WhenApplicationIdle(this IDispatcherService dispatcher, Action action)
        {
            dispatcher.BeginInvoke(action, DispatcherPriority.ApplicationIdle);
        }

        public static void OnApplicationIdle(this IDispatcherService dispatcher, Action action)
        {
            // Same priority as WhenApplicationIdle, but action is wrapped in an anonymous delegate
            // before queuing.
            dispatcher.BeginInvoke(delegate() { action(); }, DispatcherPriority.ApplicationIdle);
        }

        public static void OnApplicationIdle(this IDispatcherService dispatcher, Action action, System.Threading.CancellationToken cancellation)
        {
            dispatcher.BeginInvoke(
                delegate()
                {
                    // A token cancelled before the idle slot arrives drops the action silently,
                    // with nothing reported to the caller.
                    if (cancellation.IsCancellationRequested)
                    {
                        return;
                    }

                    action();
                },
                DispatcherPriority.ApplicationIdle);
        }

        public static Task OnSystemIdleAsync(this IDispatcherService dispatcher, Action action)
        {
            // Passes CancellationToken.None, so this overload's work can't be cancelled.
            return dispatcher.SendWorkAsync(action, System.Threading.CancellationToken.None, DispatcherPriority.SystemIdle);
        }

        public static Task OnSystemIdleAsync(this IDispatcherService dispatcher, Action action, System.Threading.CancellationToken cancellation)
        {
            return dispatcher.SendWorkAsync(action, cancellation, DispatcherPriority.SystemIdle);
        }

        public static Task OnApplicationIdleAsync(this IDispatcherService dispatcher, Action action)
        {
            return dispatcher.SendWorkAsync(action, DispatcherPriority.ApplicationIdle);
        }

        public static Task OnApplicationIdleAsync(this IDispatcherService dispatcher, Action action, System.Threading.CancellationToken cancellation)
        {
            return dispatcher.SendWorkAsync(action, cancellation, DispatcherPriority.ApplicationIdle);
        }
    }
}
