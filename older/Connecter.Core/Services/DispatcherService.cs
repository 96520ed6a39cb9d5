/*
 * Wraps the application's WPF Dispatcher so callers can run work on the UI thread blocking,
 * fire-and-forget, or as awaitable tasks. SendWorkAsync overloads always post through
 * BeginInvokeNonBlockingCore and report the outcome through a TaskCompletionSource. BeginInvoke
 * overloads go through BeginInvokeCore, which may run the delegate inline. QueueWorkAsync sends
 * actions through a QueuedTaskScheduler layered over a DispatcherTaskScheduler that posts back
 * through this same service. Construction reads Application.Current, so the WPF Application must
 * exist first.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;
using System.Windows;
using System.Windows.Threading;
using Connecter.Composition;
using Connecter.Diagnostics;

namespace Connecter.Services
{
	[ExportService( ServiceType.Service, typeof( IDispatcherService ) ), PartCreationPolicy( CreationPolicy.Shared )]
	/// <inheritdoc />
	internal class DispatcherService : IDispatcherService
	{
		private readonly Dispatcher mDispatcher;
		private readonly DispatcherTaskScheduler mTaskScheduler;
		private readonly TaskFactory mQueuedTaskFactory;

		private int ThreadId
		{
			get
			{
				return this.mDispatcher.Thread.ManagedThreadId;
			}
		}

		public bool IsApplicationDispatcherThread()
		{
			return Thread.CurrentThread.ManagedThreadId == this.ThreadId;
		}

		public TaskScheduler DispatcherTaskScheduler
		{
			get
			{
				return this.mTaskScheduler;
			}
		}

		public DispatcherService()
		{
			this.mDispatcher = Application.Current.Dispatcher;
			this.mDispatcher.Thread.Name = "ui thread";

			this.mTaskScheduler = new DispatcherTaskScheduler( this );
			// Tasks started through this factory pass through the queue and are then posted by
			// DispatcherTaskScheduler, so they run on the UI thread.
			this.mQueuedTaskFactory = new TaskFactory( new QueuedTaskScheduler( this.mTaskScheduler ) );
		}

		/// <summary>
		/// The inline check here uses DiagnosticUtilsEx rather than IsApplicationDispatcherThread;
		/// from any other thread the caller blocks until the dispatcher has run the action.
		/// </summary>
		public void Invoke( Action action )
		{
			//only call back if we need to
			if( DiagnosticUtilsEx.IsCalledOnUIThread() )
			{
				action.Invoke();
				return;
			}

			this.mDispatcher.Invoke( action );
		}

		/// <summary>
		/// The action is always posted, even from the UI thread, so it runs later; its exceptions
		/// fault the returned task instead of reaching the dispatcher.
		/// </summary>
		public Task SendWorkAsync( Action action, DispatcherPriority priority )
		{
			var tokenSource = new TaskCompletionSource<bool>();

			this.BeginInvokeNonBlockingCore( () =>
			{
				try
				{
					action.Invoke();
					tokenSource.SetResult( true );
				}
				catch( Exception ex )
				{
					tokenSource.SetException( ex );
				}
			}, priority );

			return tokenSource.Task;
		}

		public Task SendWorkAsync( Action action, CancellationToken cancellation, DispatcherPriority priority )
		{
			var tokenSource = new TaskCompletionSource<bool>();

			this.BeginInvokeNonBlockingCore( () =>
			{
				// Cancellation is checked once, when the dispatcher reaches the item; an
				// OperationCanceledException thrown by the action also marks the task canceled.
				if( cancellation.IsCancellationRequested )
				{
					tokenSource.SetCanceled();
					return;
				}

				try
				{
					action.Invoke();
					tokenSource.SetResult( true );
				}
				catch( OperationCanceledException )
				{
					tokenSource.SetCanceled();
				}
				catch( Exception ex )
				{
					tokenSource.SetException( ex );
				}
			}, priority );

			return tokenSource.Task;
		}

		public Task<TResult> SendWorkAsync<TResult>( Func<TResult> action, DispatcherPriority priority )
		{
			var tokenSource = new TaskCompletionSource<TResult>();

			this.BeginInvokeNonBlockingCore( () =>
			{
				try
				{
					tokenSource.SetResult( action.Invoke() );
				}
				catch( Exception ex )
				{
					tokenSource.SetException( ex );
				}
			}, priority );

			return tokenSource.Task;
		}

		/// <summary>
		/// Unlike SendWorkAsync, this takes no priority; ordering comes from the queued scheduler.
		/// </summary>
		public Task QueueWorkAsync( Action action )
		{
			return this.mQueuedTaskFactory.StartNew( action );
		}

		public void BeginInvoke( Action action )
		{
			this.BeginInvoke( action, new object[] { } );
		}

		public void BeginInvoke( Action action, DispatcherPriority priority )
		{
			this.BeginInvoke( action, priority, new object[] { } );
		}

		/// <summary>
		/// A canceled item is skipped silently, and an OperationCanceledException from the action
		/// is swallowed; other exceptions still propagate.
		/// </summary>
		public void BeginInvoke( Action action, CancellationToken cancellation, DispatcherPriority priority )
		{
			this.BeginInvoke( () =>
			{
				if( cancellation.IsCancellationRequested )
				{
					return;
				}

				try
				{
					action.Invoke();
				}
				catch( OperationCanceledException ) { }

			}, priority );
		}

		public void BeginInvoke( Delegate method, params object[] parameters )
		{
			this.BeginInvokeCore( method, DispatcherPriority.Normal, parameters );
		}

		public void BeginInvoke( Delegate method, DispatcherPriority priority, params object[] parameters )
		{
			this.BeginInvokeCore( method, priority, parameters );
		}

		private void BeginInvokeCore( Delegate method, DispatcherPriority priority, params object[] parameters )
		{
			// Only Normal or higher runs inline on the UI thread. For example, Background priority
			// from the UI thread is still queued behind pending work, while Send runs at once.
			// DynamicInvoke wraps thrown exceptions in TargetInvocationException.
			if( this.IsApplicationDispatcherThread() && priority >= DispatcherPriority.Normal )
			{
				method.DynamicInvoke( parameters );
				return;
			}
			this.mDispatcher.BeginInvoke( method, priority, parameters );
		}

		/// <summary>
		/// Unlike BeginInvokeCore, this never runs inline, even on the UI thread.
		/// </summary>
		private void BeginInvokeNonBlockingCore( Action action, DispatcherPriority priority, params object[] parameters )
		{
			this.mDispatcher.BeginInvoke( action, priority, parameters );
		}

		private void BeginInvokeNonBlockingCore( Delegate method, DispatcherPriority priority, params object[] parameters )
		{
			this.mDispatcher.BeginInvoke( method, priority, parameters );
		}
	}
}
