/*
 * Non-generic counterpart for a plain Task, with callbacks for error, cancellation, completion and
 * finishing, each chainable.
 */
using System;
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
}
