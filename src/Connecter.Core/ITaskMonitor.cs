/*
 * Defines fluent interfaces for watching a task and chaining callbacks on its outcome, in a plain
 * form and a generic form that carries a result. A monitor receives its task through AttachTo,
 * exposes a CancellationToken and a CancelTask request whose option defaults to None, and
 * CaptureContext returns a continuation. OnError, OnCanceled, WhenDone and WhenFinishes on that
 * continuation each return the same continuation type, so calls can be chained.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter
{
    public interface ITaskContinuation
    {
        ITaskContinuation OnError(Action<Exception> action);

        ITaskContinuation OnCanceled(Action action);

        ITaskContinuation WhenDone(Action action);

        ITaskContinuation WhenFinishes(Action<Task> action);
    }

    public interface ITaskContinuation<TResult>
    {
        ITaskContinuation<TResult> OnError(Action<Exception> action);

        ITaskContinuation<TResult> OnCanceled(Action action);

        /// <summary>
        /// Unlike the non-generic WhenDone, this callback receives the task's result value.
        /// </summary>
        ITaskContinuation<TResult> WhenDone(Action<TResult> action);

        ITaskContinuation<TResult> WhenFinishes(Action<Task<TResult>> action);
    }

    public interface ITaskMonitor
    {
        CancellationToken CancellationToken { get; }

        ITaskMonitor AttachTo(Task task);

        void CancelTask(TaskMonitorCancellationOptions option = TaskMonitorCancellationOptions.None);

        ITaskContinuation CaptureContext();
    }

    public interface ITaskMonitor<TResult>
    {
        CancellationToken CancellationToken { get; }

        ITaskMonitor<TResult> AttachTo(Task<TResult> task);

        void CancelTask(TaskMonitorCancellationOptions option = TaskMonitorCancellationOptions.None);

        ITaskContinuation<TResult> CaptureContext();
    }
}
