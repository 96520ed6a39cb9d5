/*
 * An IActivityLogger that records nothing, with Instance as a shared ready-made copy. Its Measure
 * methods skip all timing and just run the delegate, so results and exceptions reach the caller
 * unchanged.
 */
namespace Connecter
{
    using System;
    using System.Threading.Tasks;

    public class NullActivityLodder : IActivityLogger
    {
        public static readonly NullActivityLodder Instance = new NullActivityLodder();

        public void AddActivity(string message)
        {
        }

        public void AddActivity(string format, params object[] args)
        {
        }

        public Task AddActivityAsync(string message)
        {
            // This is an already completed task, so awaiting it returns at once, and the bool is
            // not visible through the Task return type.
            return Task.FromResult(true);
        }

        public Task AddActivityAsync(string format, params object[] args)
        {
            return Task.FromResult(true);
        }

        public void AddOperationStarted(string operationName)
        {
        }

        public void AddOperationFinished(string operationName, System.Diagnostics.Stopwatch stopwatch)
        {
        }

        public void Measure(string operationName, Action action)
        {
            action.Invoke();
        }

        public TResult Measure<TResult>(string operationName, Func<TResult> action)
        {
            return action.Invoke();
        }

        public Task MeasureAsync(string operationName, Func<Task> action)
        {
            // The delegate's own task is returned rather than awaited, so a fault or cancellation
            // shows only when the caller awaits it.
            return action.Invoke();
        }

        public Task<TResult> MeasureAsync<TResult>(string operationName, Func<Task<TResult>> action)
        {
            return action.Invoke();
        }
    }
}
