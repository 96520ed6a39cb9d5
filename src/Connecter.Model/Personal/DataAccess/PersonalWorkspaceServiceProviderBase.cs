/*
 * Runs workspace queries and commands on one dedicated scheduler thread, giving each call a new
 * context built from the shared data provider factory. The synchronous methods run the delegate
 * inline when the caller is already on that thread. Otherwise they queue a task to the scheduler
 * and block until it finishes. The async methods always queue and return the task. Each queued
 * task disposes its context in a finally block once the delegate has run, and the overloads that
 * take options also save before disposing when SaveChanges is set.
 */
using Connecter.DataAccess;
using Connecter.Model;
using sybelio.Threading;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Personal.DataAccess
{
    public abstract class PersonalWorkspaceServiceProviderBase : IWorkspaceServiceProvider, IDisposable
    {
        private readonly IDataProviderFactory mDataProviderFactory;
        /// <summary>
        /// Holds the scheduler that every queued operation of this provider is started on, and
        /// tells callers whether they are already running on its thread.
        /// </summary>
        private readonly PersonalWorkspaceConcurrencyContext mConcurrencyContext;

        public PersonalWorkspaceServiceProviderBase (IDataProviderFactory dataProviderFactory, string workspaceName)
        {
            mDataProviderFactory = dataProviderFactory;
            // The thread name comes from the subclass, so the WebProducts provider gets a thread
            // named "Personal WebProducts Workspace thread".
            mConcurrencyContext = new PersonalWorkspaceConcurrencyContext($"{workspaceName} thread");
        }

        public TResult StartWorkspaceQuery<TResult>(Func<IWorkspaceQueryContext, TResult> action)
        {
            // On the scheduler's own thread the delegate runs directly on the caller's stack,
            // which avoids queuing onto the scheduler from that thread and then blocking on the
            // task; no task or finally-disposal wraps this path.
            if (mConcurrencyContext.IsDatabaseThread)
                return action(new WorkspaceQueryContext(mDataProviderFactory));

            // Result blocks the calling thread until the scheduler has run the task; an exception
            // thrown by the delegate reaches the caller wrapped in an AggregateException.
            return StartWorkspaceOperationAsyncCore<TResult, WorkspaceQueryContext> (action, CancellationToken.None).Result;
        }

        public void StartWorkspaceQuery(Action<IWorkspaceQueryContext> action)
        {
            if (mConcurrencyContext.IsDatabaseThread)
                action(new WorkspaceQueryContext(mDataProviderFactory));
            else
                StartWorkspaceOperationAsyncCore<WorkspaceQueryContext> (action, CancellationToken.None).Wait ();
        }

        public void StartWorkspaceCommand(Action<IWorkspaceCommandContext> action)
        {
            if (mConcurrencyContext.IsDatabaseThread)
                action(new WorkspaceCommandContext(mDataProviderFactory));
            else
                StartWorkspaceOperationAsyncCore<WorkspaceCommandContext> (action, CancellationToken.None).Wait ();
        }

        public TResult StartWorkspaceCommand<TResult>(Func<IWorkspaceCommandContext, TResult> action)
        {
            if (mConcurrencyContext.IsDatabaseThread)
                return action(new WorkspaceCommandContext(mDataProviderFactory));

            return StartWorkspaceOperationAsyncCore<TResult, WorkspaceCommandContext>(action, CancellationToken.None).Result;
        }

        public Task StartWorkspaceQueryAsync(Action<IWorkspaceQueryContext> action)
        {
            // The async overloads never check IsDatabaseThread; they always queue, and the
            // returned task completes only after the context has been disposed.
            return StartWorkspaceOperationAsyncCore<WorkspaceQueryContext>(action, CancellationToken.None);
        }

        public Task StartWorkspaceQueryAsync(Action<IWorkspaceQueryContext> action, CancellationToken cancellation)
        {
            return StartWorkspaceOperationAsyncCore<WorkspaceQueryContext>(action, cancellation);
        }

        public Task<TResult> StartWorkspaceQueryAsync<TResult>(Func<IWorkspaceQueryContext, TResult> action)
        {
            return StartWorkspaceOperationAsyncCore<TResult, WorkspaceQueryContext>(action, CancellationToken.None);
        }

        public Task<TResult> StartWorkspaceQueryAsync<TResult>(Func<IWorkspaceQueryContext, TResult> action, CancellationToken cancellation)
        {
            return StartWorkspaceOperationAsyncCore<TResult, WorkspaceQueryContext>(action, cancellation);
        }

        public Task StartWorkspaceCommandAsync(Action<IWorkspaceCommandContext> action)
        {
            return StartWorkspaceOperationAsyncCore<WorkspaceCommandContext>(action, CancellationToken.None);
        }

        /// <summary>
        /// Only this overload and its TResult twin honour WorkspaceCommandOptions.SaveChanges.
        /// </summary>
        public Task StartWorkspaceCommandAsync(WorkspaceCommandOptions options, Action<IWorkspaceCommandContext> action)
        {
            return StartWorkspaceOperationAsyncCore<WorkspaceCommandContext>(options, action, CancellationToken.None);
        }

        public Task<TResult> StartWorkspaceCommandAsync<TResult>(Func<IWorkspaceCommandContext, TResult> action)
        {
            return StartWorkspaceOperationAsyncCore<TResult, WorkspaceCommandContext>(action, CancellationToken.None);
        }

        public Task<TResult> StartWorkspaceCommandAsync<TResult>(WorkspaceCommandOptions options, Func<IWorkspaceCommandContext, TResult> action)
        {
            return StartWorkspaceOperationAsyncCore<TResult, WorkspaceCommandContext>(options, action, CancellationToken.None);
        }

        private Task<TResult> StartWorkspaceOperationAsyncCore<TResult, TContext> (Func<TContext, TResult> work, CancellationToken cancellation) 
            where TContext : class
        {
            // Built on the calling thread through reflection, so TContext must have a public
            // constructor that accepts the IDataProviderFactory, otherwise CreateInstance throws
            // before any task exists.
            var context = Activator.CreateInstance(typeof(TContext), mDataProviderFactory);

            // The context travels as the task's state object; the token only stops the delegate if
            // it is cancelled before the task starts, and the delegate itself never checks it.
            var task = new Task<TResult>(
                (state) => 
                {
                    var typedContext = state as TContext;
                    try
                    {
                        return work(typedContext);
                    }
                    finally
                    {
                        // Runs on the scheduler thread whether the work returns or throws, so a
                        // failed operation still releases its context before the task faults.
                        var disposableContext = typedContext as IDisposable;
                        if (disposableContext != null)
                            disposableContext.Dispose();
                    }
                },
                context,
                cancellation);

            // Started on the single-thread scheduler rather than the default pool, so the work and
            // the disposal both happen on the database thread.
            task.Start(mConcurrencyContext.Scheduler);

            return task;
        }

        private Task<TResult> StartWorkspaceOperationAsyncCore<TResult, TContext>(WorkspaceCommandOptions options, Func<TContext, TResult> work, CancellationToken cancellation) 
            where TContext : class
        {
            var context = Activator.CreateInstance(typeof(TContext), mDataProviderFactory);

            var task = new Task<TResult>(
                (state) =>
                {
                    var typedContext = state as TContext;
                    try
                    {
                        // Save runs only after the work returns normally; if the work throws,
                        // nothing is saved and the exception faults the task after disposal.
                        TResult result = work(typedContext);

                        if (options.HasFlag(WorkspaceCommandOptions.SaveChanges))
                        {
                            // The captured context is the same object as typedContext; the cast
                            // fails for WorkspaceQueryContext, so a query never saves even when
                            // the flag is set.
                            var command = context as WorkspaceCommandContext;
                            if (command != null)
                                command.SaveChanges ();
                        }

                        return result;
                    }
                    finally
                    {
                        var disposableContext = typedContext as IDisposable;
                        if (disposableContext != null)
                            disposableContext.Dispose ();
                    }
                },
                context,
                cancellation);

            task.Start(mConcurrencyContext.Scheduler);

            return task; 
        }

        /// <summary>
        /// Action counterpart of the Func core without options: same creation, state passing,
        /// scheduling and finally-disposal, but the task carries no result.
        /// </summary>
        private Task StartWorkspaceOperationAsyncCore<TContext>(Action<TContext> work, CancellationToken cancellation)
            where TContext : class
        {
            var context = Activator.CreateInstance(typeof(TContext), mDataProviderFactory);

            var task = new Task(
                (state) =>
                {
                    var typedContext = state as TContext;
                    try
                    {
                        work(typedContext);
                    }
                    finally
                    {
                        var disposableContext = typedContext as IDisposable;
                        if (disposableContext != null)
                            disposableContext.Dispose ();
                    }
                },
                context,
                cancellation);

            task.Start(mConcurrencyContext.Scheduler);

            return task;
        }

        private Task StartWorkspaceOperationAsyncCore<TContext>(WorkspaceCommandOptions options, Action<TContext> work, CancellationToken cancellation)
            where TContext : class
        {
            var context = Activator.CreateInstance(typeof(TContext), mDataProviderFactory);

            var task = new Task(
                (state) =>
                {
                    var typedContext = state as TContext;
                    try
                    {
                        work(typedContext);

                        if (options.HasFlag(WorkspaceCommandOptions.SaveChanges))
                        {
                            var command = context as WorkspaceCommandContext;
                            if (command != null)
                                command.SaveChanges();
                        }
                    }
                    finally
                    {
                        var disposableContext = typedContext as IDisposable;
                        if (disposableContext != null)
                            disposableContext.Dispose ();
                    }
                },
                context,
                cancellation);

            task.Start(mConcurrencyContext.Scheduler);

            return task;
        }

        public void Dispose()
        {
            // Disposes every database context that the factory reports and that implements
            // IDisposable; the scheduler and its thread are not touched here.
            foreach (var disposableContext in mDataProviderFactory.DatabaseContexts.OfType<IDisposable> ())
                disposableContext.Dispose();
        }

        private class PersonalWorkspaceConcurrencyContext
        {
            public readonly SingleThreadTaskScheduler Scheduler;

            public bool IsDatabaseThread
            {
                // True only when the current managed thread id matches the scheduler's thread id,
                // meaning the code is already running inside a queued operation.
                get { return Thread.CurrentThread.ManagedThreadId == Scheduler.ThreadId; }
            }

            public PersonalWorkspaceConcurrencyContext (string threadName)
            {
                Scheduler = new SingleThreadTaskScheduler(threadName);
            }
        }
    }
}
