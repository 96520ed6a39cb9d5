using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using TracerX;
using System.Windows.Threading;
using Connecter;
using System.Threading.Tasks.Schedulers;

namespace Connecter.Model
{
    /// <summary>
    /// Runs database work on one QueuedTaskScheduler. A new context comes from the factory for
    /// every command or query and is disposed when that work ends.
    /// </summary>
    public class DatabaseTaskFactory<TContext> where TContext : IDisposable
    {
		// Only one user command can be executed at the same time, this field is used to synronize this behaviour
		private bool mIsCommandRunning = false;
		// The command that was started last; only its completion may start the next one.
		private Task mRunningCommand;
		// Use to order commands to be executed one after another.
		private readonly Queue<Task> mCommandsQueue;
        private readonly TaskScheduler mCommandsTaskCheduler;

        // Task factory for low priority queries
        private readonly TaskFactory mLowPriorityQiuriesTaskFactory;
        // Task factory for high priority queries
        private readonly TaskFactory mHightPriorityQuiriesTaskFactory;

        private readonly Func<TContext> mContextFactory;

        public DatabaseTaskFactory(int threadsCount, 
            TaskPriority commandsPriority, 
            Func<TContext> contextFactory)
        {
            mContextFactory = contextFactory;

            mCommandsQueue = new Queue<Task>();
            // The three queues share the same pool of threadsCount threads. A lower priority
            // number is served first: commands at 0 (if not Low), high-priority queries at 1,
            // low-priority queries at 2, Low commands at 3.
            var queuedScheduler = new QueuedTaskScheduler(threadsCount);
            mHightPriorityQuiriesTaskFactory = new TaskFactory(queuedScheduler.ActivateNewQueue(1));
            mLowPriorityQiuriesTaskFactory = new TaskFactory(queuedScheduler.ActivateNewQueue(2));

			var priority = commandsPriority == TaskPriority.Low ? 3 : 0;
			mCommandsTaskCheduler = queuedScheduler.ActivateNewQueue(priority);
        }

		/// <summary>
		/// All user commands run via this method will be ordered so that only one command will be executed at a time
		/// </summary>
        public Task StartCommand(Action<TContext> work, CancellationToken cancellation)
        {
            // The task is created but not started, so a queued command does not run until the
            // previous one finishes.
            var task = new Task(()=> { using (var context = mContextFactory()) work(context); }, cancellation);

            // Enforce order of command execution
            lock (mCommandsQueue)
            {
                // The flag and the queue change only under this lock, so at most one command has
                // been started and is still unfinished at any time.
                if (mIsCommandRunning)
                    mCommandsQueue.Enqueue(task);
                else
                {
                    task.Start(mCommandsTaskCheduler);
                    mIsCommandRunning = true;
                    mRunningCommand = task;
                }
            }

            // This continuation runs whether the command succeeds, faults or is cancelled, so one
            // failing command does not stall the queue.
            task.WhenFinishes((t) =>    // Start next command if exists
            {
                lock (mCommandsQueue)
                {
                    // A queued task cancelled before it started also completes; it must not
                    // release the running command's turn.
                    if (task != mRunningCommand)
                        return;
                    mIsCommandRunning = false;
                    mRunningCommand = null;
                    // Queued tasks that were cancelled before they started are skipped.
                    while (mCommandsQueue.Count > 0)
                    {
                        var nextTask = mCommandsQueue.Dequeue();
                        try
                        {
                            nextTask.Start(mCommandsTaskCheduler);
                        }
                        catch (InvalidOperationException)
                        {
                            continue;
                        }
                        mIsCommandRunning = true;
                        mRunningCommand = nextTask;
                        break;
                    }
                }
            }, TaskScheduler.Default);

            return task;
        }

		/// <summary>
		/// Queries are not serialized. They run concurrently with commands and with each other, up
		/// to the thread count.
		/// </summary>
		public Task<T> StartQuery<T>(Func<TContext, T> work, CancellationToken cancellation, TaskPriority priority)
		{
			var taskFactory = priority == TaskPriority.Low ? mLowPriorityQiuriesTaskFactory : mHightPriorityQuiriesTaskFactory;
            var task = taskFactory.
                StartNew<T>(() => { using (var context = mContextFactory()) return work(context); }, cancellation);
			return task;
		}
    }
}
