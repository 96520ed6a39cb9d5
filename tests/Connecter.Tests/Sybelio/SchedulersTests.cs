using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;
using Xunit;

namespace Connecter.Tests.Sybelio
{
    /// <summary>
    /// The schedulers the database and container task factories run on.
    /// </summary>
    public class SchedulersTests
    {
        [Fact]
        public void Waiting_tasks_of_a_lower_numbered_queue_run_first()
        {
            using (var scheduler = new QueuedTaskScheduler(1))
            {
                var high = new TaskFactory(scheduler.ActivateNewQueue(1));
                var low = new TaskFactory(scheduler.ActivateNewQueue(2));
                var order = new ConcurrentQueue<string>();
                var gate = new ManualResetEventSlim();

                // The only thread is held until both queues have waiting tasks.
                var blocker = low.StartNew(() => gate.Wait());
                var lowTasks = Enumerable.Range(0, 2).Select(i => low.StartNew(() => order.Enqueue("low"))).ToArray();
                var highTask = high.StartNew(() => order.Enqueue("high"));
                gate.Set();

                Assert.True(Task.WaitAll(lowTasks.Concat(new[] { highTask, blocker }).ToArray(), 5000));
                Assert.Equal(new[] { "high", "low", "low" }, order);
            }
        }

        [Fact]
        public void A_limited_scheduler_never_runs_more_tasks_at_once_than_its_level()
        {
            var factory = new TaskFactory(new LimitedConcurrencyLevelTaskScheduler(2));
            int running = 0, maxRunning = 0;

            var tasks = Enumerable.Range(0, 8).Select(i => factory.StartNew(() =>
            {
                int now = Interlocked.Increment(ref running);
                InterlockedMax(ref maxRunning, now);
                Thread.Sleep(20);
                Interlocked.Decrement(ref running);
            })).ToArray();

            Assert.True(Task.WaitAll(tasks, 5000));
            Assert.InRange(maxRunning, 1, 2);
        }

        private static void InterlockedMax(ref int target, int value)
        {
            int current;
            while ((current = Volatile.Read(ref target)) < value && Interlocked.CompareExchange(ref target, value, current) != current)
            {
            }
        }
    }
}
