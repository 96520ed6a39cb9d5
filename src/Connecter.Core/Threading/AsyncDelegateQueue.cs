/*
 * Runs queued async delegates strictly one after another. Enqueue posts its work to a task factory
 * built with parallelism 1, which adds the entry and tries to start it. ExecuteNextMethod starts
 * the head entry only when no task is running. A continuation on the completed task clears the
 * running flag and starts the next entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using sybelio.Diagnostics;

namespace Connecter.Threading
{
	public class AsyncDelegateQueue
	{
		public AsyncDelegateQueue()
		{
			this.mEntriesQueue = new Queue<Entry>();
			this.mTaskFactory = new LimitedConcurrencyLevelTaskFactory(maxDegreeOfParallelism: 1);
		}

		public void Enqueue(Func<Task> action, Action<Exception> onError = null)
		{
			mTaskFactory.StartNew(() =>
			{
				var entry = new Entry()
				{
					AsyncMethod = action,
					OnError = onError
				};
				mEntriesQueue.Enqueue(entry);

				ExecuteNextMethod();
			});
		}

		private void ExecuteNextMethod()
		{
			if (!mHasRunningTask &&
				mEntriesQueue.Any())
			{
				var nextEntry = mEntriesQueue.Dequeue();

				Task task;

				try
				{
					// A delegate that throws before returning a task is logged and skipped, and
					// its OnError is not called.
					task = nextEntry.AsyncMethod();
				}
				catch (Exception e)
				{
					Log.Error(e, "Error while executing async method");
					ExecuteNextMethod();
					return;
				}

				if (nextEntry.OnError != null)
				{
					task.ContinueWith(t =>
					{
						// Runs only for a faulted task and receives the task's AggregateException.
						nextEntry.OnError(t.Exception);
					}, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
				}

				// Registered without options, so the queue also advances after a faulted or
				// canceled task.
				task.ContinueWith(t =>
				{
					mHasRunningTask = false;

					ExecuteNextMethod();
				}, mTaskFactory.Scheduler);

				mHasRunningTask = true;
			}
		}

		private readonly Queue<Entry> mEntriesQueue;
		private readonly LimitedConcurrencyLevelTaskFactory mTaskFactory;

		private bool mHasRunningTask;

		private class Entry
		{
			public Func<Task> AsyncMethod;
			public Action<Exception> OnError;
		}
	}
}
