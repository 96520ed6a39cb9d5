/*
 * Fluent continuation for a Task<TResult>: each method registers a callback and returns
 * ITaskContinuation<TResult> for chaining, and WhenDone receives the result.
 */
using System;
using System.Threading.Tasks;

namespace Connecter
{
	public interface ITaskContinuation<TResult>
    {
        ITaskContinuation<TResult> OnError(Action<Exception> action);

        ITaskContinuation<TResult> OnCanceled(Action action);

        ITaskContinuation<TResult> WhenDone(Action<TResult> action);

        ITaskContinuation<TResult> WhenFinishes(Action<Task<TResult>> action);
    }
}
