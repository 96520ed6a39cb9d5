/*
 * Contracts for running work on the application's dispatcher thread. The minimal one only invokes
 * synchronously; the service adds a thread check, a TaskScheduler, awaitable send and queue
 * methods, and fire-and-forget BeginInvoke overloads with priority and cancellation.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Connecter.Services
{
    public interface IDispatcher
    {
        void Invoke(Action action);
    }

    public interface IDispatcherService : IDispatcher
    {
        bool IsApplicationDispatcherThread();
        TaskScheduler DispatcherTaskScheduler { get; }

        /// <summary>
        /// When no priority is passed, DispatcherPriority.Normal is used.
        /// </summary>
        Task SendWorkAsync(Action action, DispatcherPriority priority = DispatcherPriority.Normal);
        Task SendWorkAsync(Action action, CancellationToken cancellation, DispatcherPriority priority = DispatcherPriority.Normal);
        Task<TResult> SendWorkAsync<TResult>(Func<TResult> action, DispatcherPriority priority = DispatcherPriority.Normal);
        Task QueueWorkAsync(Action action);
        void BeginInvoke(Action action);
        void BeginInvoke(Action action, DispatcherPriority priority);
        void BeginInvoke(Action action, CancellationToken cancellation, DispatcherPriority priority);
        /// <summary>
        /// Takes any delegate, with its arguments as a params array.
        /// </summary>
        void BeginInvoke(Delegate method, params object[] parameters);
        void BeginInvoke(Delegate method, DispatcherPriority priority, params object[] parameters);
    }
}
