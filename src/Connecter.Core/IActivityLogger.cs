/*
 * Activity log contract: plain and format-string messages, sync and async, and operation start and
 * finish markers, where the finish marker takes the Stopwatch that timed the operation. Measure
 * overloads take the work as a delegate and return its result when it has one.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Connecter
{
    public interface IActivityLogger
    {
        void AddActivity(string message);

        void AddActivity(string format, params object[] args);

        Task AddActivityAsync(string message);

        Task AddActivityAsync(string format, params object[] args);

        void AddOperationStarted(string operationName);

        void AddOperationFinished(string operationName, Stopwatch stopwatch);

        void Measure(string operationName, Action action);

        TResult Measure<TResult>(string operationName, Func<TResult> action);

        Task MeasureAsync(string operationName, Func<Task> action);

        Task<TResult> MeasureAsync<TResult>(string operationName, Func<Task<TResult>> action);
    }
}
