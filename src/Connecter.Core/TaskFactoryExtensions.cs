/*
 * Extension methods that start an async delegate on a given TaskFactory and return a task that
 * tracks the whole asynchronous operation, not just its first synchronous part.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter
{
    public static class TaskFactoryExtensions
    {
        public static Task Run(this TaskFactory factory, Func<Task> asyncAction)
        {
            return Run(factory, asyncAction, CancellationToken.None);
        }

        public static Task Run(this TaskFactory factory, Func<Task> asyncAction, CancellationToken token)
        {
            // StartNew with a Func<Task> produces a Task<Task>; Unwrap returns a proxy that
            // completes, faults or cancels together with the inner task.
            return factory.StartNew(asyncAction, token).Unwrap();
        }

        public static Task<TResult> Run<TResult>(this TaskFactory factory, Func<Task<TResult>> asyncAction)
        {
            return Run(factory, asyncAction, CancellationToken.None);
        }

        public static Task<TResult> Run<TResult>(this TaskFactory factory, Func<Task<TResult>> asyncAction, CancellationToken token)
        {
            return factory.StartNew(asyncAction, token).Unwrap();
        }
    }
}
