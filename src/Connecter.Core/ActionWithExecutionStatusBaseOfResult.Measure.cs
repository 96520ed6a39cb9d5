// Written for the build: the step-measuring helpers the 005 preview-studio action calls on its
// base and no part holds.
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using sybelio.Diagnostics;

namespace Connecter
{
    public abstract partial class ActionWithExecutionStatusBase<TResult>
    {
        /// <summary>
        /// Runs one step of the work: it becomes the current activity, and its duration (or
        /// failure) is logged.
        /// </summary>
        protected async Task MeasureAsync(string operationName, Func<Task> action)
        {
            await MeasureWithResultAsync(operationName, async () => { await action().ConfigureAwait(false); return true; }).ConfigureAwait(false);
        }

        protected async Task<TStepResult> MeasureWithResultAsync<TStepResult>(string operationName, Func<Task<TStepResult>> action)
        {
            AddActivity(operationName);
            var stopwatch = Stopwatch.StartNew();
            try
            {
                TStepResult result = await action().ConfigureAwait(false);
                Log.Debug("{0} finished in {1} ms", operationName, stopwatch.ElapsedMilliseconds);
                return result;
            }
            catch (Exception)
            {
                Log.Debug("{0} failed after {1} ms", operationName, stopwatch.ElapsedMilliseconds);
                throw;
            }
        }
    }
}
