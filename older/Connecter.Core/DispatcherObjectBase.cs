namespace Connecter
{
    using System;
    using System.Threading.Tasks;
    using System.Windows.Threading;
    using Connecter.Services;

    /// <summary>
    /// This class isn't and shouldn't strictly of DispatcherObject type and shouldn't inherits Dispatcher Model
    /// This DispatcherObjectBase is a kind of "Facade" over the Dispatcher object model. 
    /// It enables you to create a mockup version for when testing your library and not having to use the actual WPF Dispatcher object
    /// </summary>
    public abstract class DispatcherObjectBase<TObj> : IDispatcherObject<TObj>
        where TObj : class, IDispatcherObject
    {
        /// <summary>
        /// The dispatcher is injected so that tests can pass in a fake in place of the WPF
        /// dispatcher.
        /// </summary>
        protected readonly IDispatcherService mDispatcher;
        protected DispatcherObjectBase(IDispatcherService dispatcher)
        {
            mDispatcher = dispatcher;
        }


        /// <summary>
        /// Runs synchronously and blocks the caller until the action has run on the dispatcher
        /// thread.
        /// </summary>
        public void Invoke(Action action)
        {
            mDispatcher.Invoke(action);
        }

        /// <summary>
        /// Queues the action and returns at once. The caller gets no completion signal and sees no
        /// exceptions from it.
        /// </summary>
        public void BeginInvoke(Action action, DispatcherPriority priority = DispatcherPriority.Normal)
        {
            mDispatcher.BeginInvoke(action, priority);
        }

        public Task SendWorkAsync(Action work,
            DispatcherPriority priority = DispatcherPriority.Normal)
        {
            return mDispatcher.SendWorkAsync(work, priority);
        }

        public Task<TResult> SendWorkAsync<TResult>(Func<TResult> work,
            DispatcherPriority priority = DispatcherPriority.Normal)
        {
            return mDispatcher.SendWorkAsync(work, priority);
        }

        /// <summary>
        /// Executes a delegate asynchronously on the dispatcher's thread.
        /// </summary>
        /// <param name="work">A delegate that contains the code to be executed using the dispatcher.</param>
        /// <returns>The task that enables the dispatcher's users to wait for the completion of notifications and to identify their delegates.</returns>
        public Task SendWorkAsync(Action<TObj> work,
            DispatcherPriority priority = DispatcherPriority.Normal)
        {
            // Passes this object to the work as TObj. If the derived type is not TObj, the cast
            // yields null, so derive as Foo : DispatcherObjectBase<Foo>.
            return mDispatcher.SendWorkAsync(() => work(this as TObj), priority);
        }

        /// <summary>
        /// Executes a delegate asynchronously—with the default priority—on the dispatcher's thread.
        /// </summary>
        /// <typeparam name="TResult">The return type of the delegate</typeparam>
        /// <param name="work">A delegate that contains the code to be executed using the dispatcher.</param>
        /// <returns>The task that enables the dispatcher's users to wait for the completion of notifications and provides a return value for the completion</returns>
        public Task<TResult> SendWorkAsync<TResult>(Func<TObj, TResult> work,
            DispatcherPriority priority = DispatcherPriority.Normal)
        {
            // Same rule as above: the work receives null unless this instance is a TObj.
            return mDispatcher.SendWorkAsync(() => work(this as TObj), priority);
        }
    }
}
