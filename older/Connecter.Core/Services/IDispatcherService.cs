/*
 * Declares how callers reach the WPF dispatcher thread: a check for being on it, a TaskScheduler
 * tied to it, a blocking Invoke, awaitable SendWorkAsync and QueueWorkAsync calls returning tasks,
 * and BeginInvoke overloads that return nothing.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Threading;

namespace Connecter.Services
{
	public interface IDispatcherService
	{
		bool IsApplicationDispatcherThread();

		TaskScheduler DispatcherTaskScheduler { get; }

		void Invoke(Action action);

		/// <summary>
		/// Every SendWorkAsync overload uses DispatcherPriority.Normal when the caller leaves
		/// priority out.
		/// </summary>
		Task SendWorkAsync(
			Action action,
			DispatcherPriority priority = DispatcherPriority.Normal);

		Task SendWorkAsync(
			Action action,
			CancellationToken cancellation,
			DispatcherPriority priority = DispatcherPriority.Normal);

		Task<TResult> SendWorkAsync<TResult>(
			Func<TResult> action,
			DispatcherPriority priority = DispatcherPriority.Normal);

		Task QueueWorkAsync(Action action);

		void BeginInvoke(Action action);

		void BeginInvoke(Action action, DispatcherPriority priority);

		void BeginInvoke(
			Action action,
			CancellationToken cancellation,
			DispatcherPriority priority);

		void BeginInvoke(Delegate method, params object[] parameters);

		void BeginInvoke(
			Delegate method,
			DispatcherPriority priority,
			params object[] parameters);
	}
}
