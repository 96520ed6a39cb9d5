namespace Connecter
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System;
    using System.Diagnostics;

    /// <summary>Logs activities.</summary>
    public class ActivityLogger : IActivityLogger
    {
        /// <summary>
        /// List guarded by locking on itself; AddActivityAsync writes to it from pool threads, so
        /// adds and reads of ActivityHistory take that lock.
        /// </summary>
        private readonly List<ProcessActivity> mActivityHistory = new List<ProcessActivity>();

        /// <summary>Gets history of activities.</summary>
        public IReadOnlyList<ProcessActivity> ActivityHistory
        {
            // Returns a copy taken under the lock, so later additions are not reflected in it.
            get
            {
                lock (this.mActivityHistory)
                {
                    return this.mActivityHistory.ToArray();
                }
            }
        }

        /// <summary>Adds an activity.</summary>
        /// <param name="message">An activity message.</param>
        public void AddActivity(string message)
        {
            lock (this.mActivityHistory)
            {
                this.mActivityHistory.Add(ProcessActivity.Now(message));
            }
            // A null operation name marks a plain activity, unlike the AddActivityForOperation
            // path which passes the name to OnActivityAdded.
            this.OnActivityAdded(operationName: null, message: message);
        }

        /// <summary>Adds an activity.</summary>
        /// <param name="format">An activity message format.</param>
        /// <param name="args">Arguments for the given message format.</param>
        public void AddActivity(string format, params object[] args)
        {
            // string.Format throws FormatException when the format references more arguments than
            // were given, so nothing is recorded in that case.
            this.AddActivity(string.Format(format, args));
        }

        /// <summary>Adds an activity asynchronously.</summary>
        /// <param name="message">An activity message.</param>
        /// <returns>An async task.</returns>
        public Task AddActivityAsync(string message)
        {
            // The task only moves the add to the thread pool; the entry is not guaranteed to be in
            // the history until the task completes.
            return Task.Run(() => this.AddActivity(message));
        }

        /// <summary>Adds an activity asynchronously.</summary>
        /// <param name="format">An activity message format.</param>
        /// <param name="args">Arguments for the given message format.</param>
        /// <returns>An async task.</returns>
        public Task AddActivityAsync(string format, params object[] args)
        {
            return Task.Run(() => this.AddActivity(format, args));
        }

        /// <summary>Adds an operation started activity.</summary>
        /// <param name="operationName">Operation name.</param>
        public void AddOperationStarted(string operationName)
        {
            this.AddActivityForOperation(operationName, "Starting {0}", operationName);
        }

        /// <summary>Adds an operation failed activity.</summary>
        /// <param name="operationName">Operation name.</param>
        /// <param name="stopwatch">A stopwatch.</param>
        public void AddOperationFailed(string operationName, Stopwatch stopwatch)
        {
            this.AddActivityForOperation(operationName, "{0} failed. Elapsed time: {1}", operationName, DateTimeFormatter.FormatWithMilliseconds(stopwatch.Elapsed));
        }

        /// <summary>Adds an operation cancelled activity.</summary>
        /// <param name="operationName">Operation name.</param>
        /// <param name="stopwatch">A stopwatch.</param>
        public void AddOperationCancelled(string operationName, Stopwatch stopwatch)
        {
            this.AddActivityForOperation(operationName, "{0} cancelled. Elapsed time: {1}", operationName, DateTimeFormatter.FormatWithMilliseconds(stopwatch.Elapsed));
        }

        /// <summary>Adds an operation finished activity.</summary>
        /// <param name="operationName">Operation name.</param>
        /// <param name="stopwatch">A stopwatch.</param>
        public void AddOperationFinished(string operationName, Stopwatch stopwatch)
        {
            this.AddActivityForOperation(operationName, "{0} finished. Elapsed time: {1}", operationName, DateTimeFormatter.FormatWithMilliseconds(stopwatch.Elapsed));
        }

        /// <summary>Starts measurement of an operation.</summary>
        /// <param name="operationName">Operation name.</param>
        /// <param name="action">An operation action.</param>
        public void Measure(string operationName, Action action)
        {
            // The start entry is written before timing begins, so its cost is not included in the
            // elapsed time.
            this.AddOperationStarted(operationName);
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                action.Invoke();
                // Stopped before logging so the reported time covers only the action, not the
                // history write.
                stopwatch.Stop();
                this.AddOperationFinished(operationName, stopwatch);
            }
            catch (Exception)
            {
                // Any exception is recorded as a failure with the time spent so far, then rethrown
                // unchanged so callers still handle it.
                stopwatch.Stop();
                this.AddOperationFailed(operationName, stopwatch);
                throw;
            }
        }

        /// <summary>Starts measurement of an operation.</summary>
        /// <typeparam name="TResult">Result type.</typeparam>
        /// <param name="operationName">Operation name.</param>
        /// <param name="action">An operation action.</param>
        /// <returns>Returns value computed by <paramref name="action"/>.</returns>
        public TResult Measure<TResult>(string operationName, Func<TResult> action)
        {
            // Same pattern as Measure(string, Action) but passes the action's value through.
            this.AddOperationStarted(operationName);
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                TResult result = action.Invoke();
                stopwatch.Stop();
                this.AddOperationFinished(operationName, stopwatch);
                return result;
            }
            catch (Exception)
            {
                stopwatch.Stop();
                this.AddOperationFailed(operationName, stopwatch);
                throw;
            }
        }

        /// <summary>Starts measurement of an operation.</summary>
        /// <typeparam name="TResult">Result type.</typeparam>
        /// <param name="operationName">Operation name.</param>
        /// <param name="action">An operation action.</param>
        /// <returns>Returns value computed by <paramref name="action"/>.</returns>
        public TResult Measure<TResult>(string operationName, Func<MeasureOperationResult<TResult>> action)
        {
            this.AddOperationStarted(operationName);
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                // Here the action reports its own outcome, so a returned Failed or Cancelled
                // status is logged as such without throwing.
                MeasureOperationResult<TResult> result = action.Invoke();
                stopwatch.Stop();

                // A status outside the three handled values logs no closing entry, leaving only
                // the start entry in the history.
                switch (result.Status)
                {
                    case MeasureOperationResultStatus.Successful:
                        this.AddOperationFinished(operationName, stopwatch);
                        break;

                    case MeasureOperationResultStatus.Failed:
                        this.AddOperationFailed(operationName, stopwatch);
                        break;

                    case MeasureOperationResultStatus.Cancelled:
                        this.AddOperationCancelled(operationName, stopwatch);
                        break;
                }

                // The result is returned whatever the status, so callers must inspect the status
                // themselves if they need it.
                return result.Result;
            }
            catch (Exception)
            {
                stopwatch.Stop();
                this.AddOperationFailed(operationName, stopwatch);
                throw;
            }
        }

        /// <summary>Starts measurement of an operation.</summary>
        /// <typeparam name="TResult">ICommonResult implementation.</typeparam>
        /// <param name="operationName">Operation name.</param>
        /// <param name="action">An operation action.</param>
        /// <returns>Returns value computed by <paramref name="action"/>.</returns>
        public TResult MeasureWithResult<TResult>(string operationName, Func<TResult> action)
                    where TResult : ICommonResult
        {
            this.AddOperationStarted(operationName);
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                TResult result = action.Invoke();
                stopwatch.Stop();

                // Checked in this order; if more than one flag is set, success wins, then failure.
                // If none is set, no closing entry is written.
                if (result.IsSuccessful)
                {
                    this.AddOperationFinished(operationName, stopwatch);
                }
                else if (result.HasFailed)
                {
                    this.AddOperationFailed(operationName, stopwatch);
                }
                else if (result.IsCancelled)
                {
                    this.AddOperationCancelled(operationName, stopwatch);
                }

                return result;
            }
            catch (Exception)
            {
                stopwatch.Stop();
                this.AddOperationFailed(operationName, stopwatch);
                throw;
            }
        }

        /// <summary>Starts measurement of an operation.</summary>
        /// <param name="operationName">Operation name.</param>
        /// <param name="action">An operation action.</param>
        /// <returns>An async task.</returns>
        public async Task MeasureAsync(string operationName, Func<Task> action)
        {
            // Asynchronous form of Measure; the start entry is added synchronously before the
            // action's task is created.
            this.AddOperationStarted(operationName);
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                // ConfigureAwait(false) lets the completion entries be written on a pool thread
                // instead of returning to the UI context.
                await action.Invoke().ConfigureAwait(false);
                stopwatch.Stop();
                this.AddOperationFinished(operationName, stopwatch);
            }
            catch (Exception)
            {
                // Also records OperationCanceledException as a failure, since only the
                // result-based overloads distinguish cancellation.
                stopwatch.Stop();
                this.AddOperationFailed(operationName, stopwatch);
                throw;
            }
        }

        /// <summary>Starts measurement of an operation.</summary>
        /// <typeparam name="TResult">Result type.</typeparam>
        /// <param name="operationName">Operation name.</param>
        /// <param name="action">An operation action.</param>
        /// <returns>An async task.</returns>
        public async Task<TResult> MeasureAsync<TResult>(string operationName, Func<Task<TResult>> action)
        {
            this.AddOperationStarted(operationName);
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                TResult result = await action.Invoke().ConfigureAwait(false);
                stopwatch.Stop();
                this.AddOperationFinished(operationName, stopwatch);
                return result;
            }
            catch (Exception)
            {
                stopwatch.Stop();
                this.AddOperationFailed(operationName, stopwatch);
                throw;
            }
        }

        /// <summary>Starts measurement of an operation.</summary>
        /// <typeparam name="TResult">Result type.</typeparam>
        /// <param name="operationName">Operation name.</param>
        /// <param name="action">An operation action.</param>
        /// <returns>An async task.</returns>
        public async Task<TResult> MeasureAsync<TResult>(string operationName, Func<Task<MeasureOperationResult<TResult>>> action)
        {
            this.AddOperationStarted(operationName);
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                // A faulted or cancelled task surfaces here as an exception and is logged as a
                // failure; only a returned status produces a cancelled entry.
                MeasureOperationResult<TResult> result = await action.Invoke().ConfigureAwait(false);
                stopwatch.Stop();

                switch (result.Status)
                {
                    case MeasureOperationResultStatus.Successful:
                        this.AddOperationFinished(operationName, stopwatch);
                        break;

                    case MeasureOperationResultStatus.Failed:
                        this.AddOperationFailed(operationName, stopwatch);
                        break;

                    case MeasureOperationResultStatus.Cancelled:
                        this.AddOperationCancelled(operationName, stopwatch);
                        break;
                }

                return result.Result;
            }
            catch (Exception)
            {
                stopwatch.Stop();
                this.AddOperationFailed(operationName, stopwatch);
                throw;
            }
        }

        /// <summary>Starts measurement of an operation.</summary>
        /// <typeparam name="TResult">ICommonResult implementation.</typeparam>
        /// <param name="operationName">Operation name.</param>
        /// <param name="action">An operation action.</param>
        /// <returns>An async task.</returns>
        public async Task<TResult> MeasureWithResultAsync<TResult>(string operationName, Func<Task<TResult>> action)
                    where TResult : ICommonResult
        {
            this.AddOperationStarted(operationName);
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            try
            {
                // Same flag precedence as MeasureWithResult applies after the await.
                TResult result = await action.Invoke().ConfigureAwait(false);
                stopwatch.Stop();

                if (result.IsSuccessful)
                {
                    this.AddOperationFinished(operationName, stopwatch);
                }
                else if (result.HasFailed)
                {
                    this.AddOperationFailed(operationName, stopwatch);
                }
                else if (result.IsCancelled)
                {
                    this.AddOperationCancelled(operationName, stopwatch);
                }

                return result;
            }
            catch (Exception)
            {
                stopwatch.Stop();
                this.AddOperationFailed(operationName, stopwatch);
                throw;
            }
        }

        /// <summary>
        /// Every history entry for an operation goes through here so that subclasses are notified
        /// with the operation name.
        /// </summary>
        private void AddActivityForOperation(string operationName, string message)
        {
            lock (this.mActivityHistory)
            {
                this.mActivityHistory.Add(ProcessActivity.Now(message));
            }
            this.OnActivityAdded(operationName: operationName, message: message);
        }

        private void AddActivityForOperation(string operationName, string format, params object[] args)
        {
            this.AddActivityForOperation(operationName, string.Format(format, args));
        }

        /// <summary>
        /// Extension point called after each entry is appended, on whatever thread made the add;
        /// the base does nothing.
        /// </summary>
        protected virtual void OnActivityAdded(string operationName, string message)
        { }
    }
}
