/*
 * Contract for handing work to a WPF dispatcher at a DispatcherPriority that defaults to Normal.
 * Invoke and BeginInvoke take an Action, while SendWorkAsync returns a Task, carrying a result
 * when the work returns one. In the generic form TObj must be a class that implements
 * IDispatcherObject, and its overloads pass a TObj to the work delegate.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Connecter
{
    public interface IDispatcherObject
    {
        void Invoke(Action action);

        void BeginInvoke(Action action, DispatcherPriority priority = DispatcherPriority.Normal);

        Task SendWorkAsync(Action work, DispatcherPriority priority = DispatcherPriority.Normal);

        Task<TResult> SendWorkAsync<TResult>(Func<TResult> work, DispatcherPriority priority = DispatcherPriority.Normal);
    }

    public interface IDispatcherObject<TObj> : IDispatcherObject where TObj : class, IDispatcherObject
    {
        Task SendWorkAsync(Action<TObj> work, DispatcherPriority priority = DispatcherPriority.Normal);

        Task<TResult> SendWorkAsync<TResult>(Func<TObj, TResult> work, DispatcherPriority priority = DispatcherPriority.Normal);
    }
}
