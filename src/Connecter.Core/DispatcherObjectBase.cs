/*
 * Each member hands its work to the dispatcher service given at construction, so derived classes
 * reach the dispatcher only through that one shared instance. The plain overloads pass the
 * caller's delegate through unchanged. The TObj overloads wrap the delegate in a closure, and the
 * cast of this is done only when the service runs that closure.
 */
using Connecter.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Connecter
{
    /// <summary>
    /// Forwards dispatcher work to the injected service; the TObj overloads pass this object to the
    /// work.
    /// </summary>
    public abstract class DispatcherObjectBase<TObj> : IDispatcherObject<TObj> 
        where TObj : class, IDispatcherObject
    {
        /// <summary>
        /// This is protected, so derived classes can also call the service directly.
        /// </summary>
        protected readonly IDispatcherService mDispatcher;

        protected DispatcherObjectBase(IDispatcherService dispatcher)
        {   
            mDispatcher = dispatcher;
        }

        #region  IDispatcherObject<TObj> implementation

        public void Invoke(Action action)
        {
            mDispatcher.Invoke(action);
        }

        public void BeginInvoke(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            mDispatcher.BeginInvoke(action, priority);
        }

        /// <summary>
        /// Awaiting the service's task means that whatever completes or faults that task reaches
        /// the caller of this method.
        /// </summary>
        public async Task SendWorkAsync(Action work, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            await mDispatcher.SendWorkAsync(action: work, priority: priority);
        }

        public async Task<TResult> SendWorkAsync<TResult>(Func<TResult> work, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            return await mDispatcher.SendWorkAsync(work, priority);
        }

        public async Task SendWorkAsync(Action<TObj> work, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            // this as TObj is null when the derived class does not implement TObj, and work then
            // gets null.
            await mDispatcher.SendWorkAsync(action: () => work(this as TObj), priority: priority);
        }

        public async Task<TResult> SendWorkAsync<TResult>(Func<TObj, TResult> work, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            // The closure returns work's result, so the service's generic overload carries TResult
            // back through the await.
            return await mDispatcher.SendWorkAsync(action: () => work(this as TObj), priority: priority);
        }

        #endregion
    }
}
