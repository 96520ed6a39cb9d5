/*
 * Wraps the WPF application dispatcher so other code can run work on the UI thread, either inline
 * or by posting it to the dispatcher queue. The BeginInvoke overloads all funnel into
 * BeginInvokeCore, which runs the delegate at once when already on the dispatcher thread at Normal
 * priority or higher and queues it otherwise. The SendWorkAsync overloads always queue and report
 * completion, failure or cancellation through a TaskCompletionSource. QueueWorkAsync instead sends
 * work through a task factory whose scheduler sits on top of the dispatcher-backed scheduler built
 * in the constructor.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel.Composition;
using Connecter.Composition;
using System.Threading.Tasks.Schedulers;
using Connecter.Diagnostics;

namespace Connecter.Services
{
    /// <summary>
    /// Shared creation policy means the container builds one instance, so the constructor runs once
    /// per container.
    /// </summary>
    [ExportService(ServiceType.Both, typeof(IDispatcherService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class DispatcherService : IDispatcherService, IDispatcher
    {
        private readonly Dispatcher mDispatcher;

        private readonly DispatcherTaskScheduler mTaskScheduler;

        private readonly TaskFactory mQueuedTaskFactory;

        /// <summary>
        /// Compared against the caller's managed thread id to decide whether work can run inline.
        /// </summary>
        private int ThreadId => mDispatcher.Thread.ManagedThreadId;

        public bool IsApplicationDispatcherThread()
        {
            return Thread.CurrentThread.ManagedThreadId == ThreadId;
        }

        public TaskScheduler DispatcherTaskScheduler => mTaskScheduler;

        public DispatcherService()
        {
            // Needs a running WPF Application; Application.Current being null here throws
            // NullReferenceException.
            mDispatcher = Application.Current.Dispatcher;
            mDispatcher.Thread.Name = "ui thread";
            mTaskScheduler = new DispatcherTaskScheduler(this);
            // Work from QueueWorkAsync passes through this QueuedTaskScheduler, which sits on top
            // of the dispatcher scheduler rather than posting to the dispatcher directly.
            mQueuedTaskFactory = new TaskFactory(new QueuedTaskScheduler(mTaskScheduler));
        }

        
        public void Invoke(Action action)
        {
            // The blocking dispatcher Invoke is skipped when DiagnosticUtilsEx.IsCalledOnUIThread
            // reports true, and the action runs inline instead.
            if (DiagnosticUtilsEx.IsCalledOnUIThread())
            {
                action();
                return;
            }

            mDispatcher.Invoke(action);
        }

        
        public Task SendWorkAsync(Action action, DispatcherPriority priority)
        {
            var tokenSource = new TaskCompletionSource<bool>();

            // Always queued, even from the UI thread, so the returned task never completes before
            // this method returns; exceptions land in the task instead of on the dispatcher.
            BeginInvokeNonBlockingCore(() =>
                {
                    try
                    {
                        action();
                        tokenSource.SetResult(true);
                    }
                    catch (Exception ex)
                    {
                        tokenSource.SetException(ex);
                    }
                }, priority);

            return tokenSource.Task;
        }

        
        public Task SendWorkAsync(Action action, CancellationToken cancellation, DispatcherPriority priority)
        {
            var tokenSource = new TaskCompletionSource<bool>();

            BeginInvokeNonBlockingCore(() =>
                {
                    // Cancellation is checked only once, just before the action runs; a token
                    // cancelled during the action has no effect unless the action throws
                    // OperationCanceledException.
                    if (cancellation.IsCancellationRequested)
                    {
                        tokenSource.SetCanceled();
                        return;
                    }

                    try
                    {
                        action.Invoke();
                        tokenSource.SetResult(true);
                    }
                    catch (OperationCanceledException)
                    {
                        tokenSource.SetCanceled();
                    }
                    catch (Exception ex)
                    {
                        tokenSource.SetException(ex);
                    }
                }, priority);

            return tokenSource.Task;
        }

        
        public Task<TResult> SendWorkAsync<TResult>(Func<TResult> action, DispatcherPriority priority)
        {
            var tokenSource = new TaskCompletionSource<TResult>();

            BeginInvokeNonBlockingCore(() =>
                {
                    try
                    {
                        tokenSource.SetResult(action.Invoke());
                    }
                    catch (Exception ex)
                    {
                        tokenSource.SetException(ex);
                    }                        
                }, priority);

            return tokenSource.Task;
        }

        
        /// <summary>
        /// The action is handed to the factory's QueuedTaskScheduler rather than posted straight to
        /// the dispatcher.
        /// </summary>
        public Task QueueWorkAsync(Action action)
        {
            return mQueuedTaskFactory.StartNew(action);
        }

        
        public void BeginInvoke(Action action)
        {
            // With no (Action, object[]) overload, this resolves to BeginInvoke(Delegate, params
            // object[]) and so uses Normal priority.
            BeginInvoke(action, new object[0]);
        }

        
        public void BeginInvoke(Action action, DispatcherPriority priority)
        {
            BeginInvoke(action, priority, new object[0]);
        }

        
        public void BeginInvoke(Action action, CancellationToken cancellation, DispatcherPriority priority)
        {
            // Passes through BeginInvokeCore, so on the UI thread at Normal or higher this runs
            // inline; exceptions other than OperationCanceledException then reach the caller,
            // while queued ones reach the dispatcher.
            BeginInvoke(() =>
                {
                    if (cancellation.IsCancellationRequested)
                    {
                        return;
                    }

                    try
                    {
                        action.Invoke();
                    }
                    catch (OperationCanceledException)
                    {
                        // no need to log
                    }

                }, priority);
        }

        
        public void BeginInvoke(Delegate method, params object[] parameters)
        {
            BeginInvokeCore(method, DispatcherPriority.Normal, parameters);
        }

        
        public void BeginInvoke(Delegate method, DispatcherPriority priority, params object[] parameters)
        {
            BeginInvokeCore(method, priority, parameters);
        }

        private void BeginInvokeCore(Delegate method, DispatcherPriority priority, params object[] parameters)
        {
            // DispatcherPriority orders Background below Normal below Send: Background is queued
            // even from the UI thread, while Normal or Send on the UI thread runs synchronously
            // via DynamicInvoke.
            if (IsApplicationDispatcherThread() == false || priority < DispatcherPriority.Normal)
            {
                mDispatcher.BeginInvoke(method, priority, parameters);
            }
            else
            {
                method.DynamicInvoke(parameters);
            }
        }

        /// <summary>
        /// Unlike BeginInvokeCore, these overloads never run inline, whatever the calling thread or
        /// priority.
        /// </summary>
        private void BeginInvokeNonBlockingCore(Action action, DispatcherPriority priority, params object[] parameters)
        {
            mDispatcher.BeginInvoke(action, priority, parameters);
        }

        private void BeginInvokeNonBlockingCore(Delegate method, DispatcherPriority priority, params object[] parameters)
        {
            mDispatcher.BeginInvoke(method, priority, parameters);
        }
    }
}
