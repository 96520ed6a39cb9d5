/*
 * Runs tasks so that tasks for the same key object execute one after another, while tasks for
 * different keys share a scheduler capped at maxDegreeOfParallelism. Start hands each request to a
 * single-slot factory, which finds or creates the key's Data and calls StartCore. StartCore either
 * starts the task or queues it behind the running one. A completion continuation, also run on that
 * factory, starts the next queued task or drops the key's entry once its queue is empty.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;
using sybelio.Diagnostics;


namespace Connecter.Model
{
    public class QueuePerObjectTaskFactory<TObj>
    {
        private class Data
        {
            public bool IsTaskRunning;
            public readonly Queue<Task> TasksQueue = new Queue<Task>();
        }

        private readonly TaskScheduler mTaskScheduler;
        private readonly Dictionary<TObj, Data> mTasks;
        private readonly LimitedConcurrencyLevelTaskFactory mSyncronizationFactory;

        public QueuePerObjectTaskFactory(int maxDegreeOfParallelism)
        {
            this.mTasks = new Dictionary<TObj, Data>();
            // Created with a concurrency level of 1. mTasks and each Data are used without locks,
            // so every access to them goes through this factory.
            this.mSyncronizationFactory = new LimitedConcurrencyLevelTaskFactory(1);

            this.mTaskScheduler = new LimitedConcurrencyLevelTaskScheduler(maxDegreeOfParallelism);
        }


        public void Start(TObj obj, Task task)
        {
            this.mSyncronizationFactory.StartNew(() => {
                Data data = null;
                if (!this.mTasks.TryGetValue(obj, out data))
                {
                    data = new Data();
                    this.mTasks.Add(obj, data);
                }
                
                this.StartCore(obj, data, task);
            });
        }

        private void StartCore(TObj obj, Data queueData, Task task)
        {
            task.OnError(ex => {
                Log.Error(ex, "exception while trying to start task for {0}", obj);
            }, TaskScheduler.Default);

            task.WhenFinishes(t => {
                // preconditioin: we are running in the 'synchronization context'

                queueData.IsTaskRunning = false;

                if (queueData.TasksQueue.Count == 0)
                {
                    this.mTasks.Remove(obj);

                    return;
                }

                queueData.IsTaskRunning = true;
                var nextTask = queueData.TasksQueue.Dequeue();
                nextTask.Start(this.mTaskScheduler);

            }, this.mSyncronizationFactory.Scheduler);


            if (queueData.IsTaskRunning)
            {
                queueData.TasksQueue.Enqueue(task);
            }
            else
            {
                queueData.IsTaskRunning = true;
                // The task must not have been started yet, because Task.Start throws
                // InvalidOperationException on a task that is running or finished. Example: t1 and
                // t2 arrive for the same key; t1 starts here, t2 is queued, and t1's continuation
                // starts t2.
                task.Start(this.mTaskScheduler);
            }
        }
    }
}
