using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using sybelio.Diagnostics;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    /// <summary>
    /// Core's status base keeps the state and runs the work; the version-control actions name the
    /// permission they need as one id string, which this class hands on as the permissions list.
    /// </summary>
    internal abstract class VersionControlItemActionStatusBase : ActionWithExecutionStatusBase<IVersionControlActionResult>
    {
        public sealed override IEnumerable<string> Permissions { get { return new[] { PermissionID }; } }

        protected abstract string PermissionID { get; }
    }

    /// <summary>
    /// A queued version-control job on one item, run by the batch executor. Its status follows the
    /// result: cancelled, failed or successful.
    /// </summary>
    internal abstract class VersionControlItemAction : VersionControlItemActionStatusBase, IVersionControlItemAction, IActivityLogger
    {
        private long mFileSize;

        protected VersionControlItemAction(IBaseItem item)
        {
            Item = item;
        }

        public IBaseItem Item { get; private set; }

        public abstract VersionControlActionType Type { get; }

        public new abstract string Permissions { get; }

        protected sealed override string PermissionID { get { return Permissions; } }

        /// <summary>
        /// Set by the action once it knows the size of the content it stores or fetches.
        /// </summary>
        public long FileSize
        {
            get { return mFileSize; }
            protected set
            {
                mFileSize = value;
                FileSizeCalculated?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler FileSizeCalculated;

        protected override ActionExecutionStatus GetStatusFromResult(IVersionControlActionResult result)
        {
            if (result.IsCancelled)
                return ActionExecutionStatus.Cancelled;
            if (result.HasFailed)
                return ActionExecutionStatus.Failed;
            return ActionExecutionStatus.Successful;
        }

        /// <summary>
        /// A measured step that yields a value: it becomes the current activity and its duration is
        /// logged.
        /// </summary>
        protected Task<TStepResult> MeasureAsync<TStepResult>(string operationName, Func<Task<TStepResult>> action)
        {
            return MeasureWithResultAsync(operationName, action);
        }

        /// <summary>
        /// The synchronous form of a measured step.
        /// </summary>
        protected void Measure(string operationName, Action action)
        {
            Measure(operationName, () => { action(); return true; });
        }

        protected TStepResult Measure<TStepResult>(string operationName, Func<TStepResult> action)
        {
            AddActivity(operationName);
            var stopwatch = Stopwatch.StartNew();
            try
            {
                var result = action();
                Log.Debug("{0} finished in {1} ms", operationName, stopwatch.ElapsedMilliseconds);
                return result;
            }
            catch (Exception)
            {
                Log.Debug("{0} failed after {1} ms", operationName, stopwatch.ElapsedMilliseconds);
                throw;
            }
        }

        // The action logs the steps of the helpers it runs (they take it as their activity logger).
        void IActivityLogger.AddActivity(string message) { AddActivity(message); }
        void IActivityLogger.AddActivity(string format, params object[] args) { AddActivity(string.Format(format, args)); }
        Task IActivityLogger.AddActivityAsync(string message) { AddActivity(message); return Task.CompletedTask; }
        Task IActivityLogger.AddActivityAsync(string format, params object[] args) { AddActivity(string.Format(format, args)); return Task.CompletedTask; }
        void IActivityLogger.AddOperationStarted(string operationName) { AddActivity(operationName); }
        void IActivityLogger.AddOperationFinished(string operationName, Stopwatch stopwatch) { Log.Debug("{0} finished in {1} ms", operationName, stopwatch.ElapsedMilliseconds); }
        void IActivityLogger.Measure(string operationName, Action action) { Measure(operationName, action); }
        TResult IActivityLogger.Measure<TResult>(string operationName, Func<TResult> action) { return Measure(operationName, action); }
        Task IActivityLogger.MeasureAsync(string operationName, Func<Task> action) { return MeasureAsync(operationName, action); }
        Task<TResult> IActivityLogger.MeasureAsync<TResult>(string operationName, Func<Task<TResult>> action) { return MeasureWithResultAsync(operationName, action); }

        protected sealed override void OnExecutionFinished(IVersionControlActionResult result)
        {
            OnExecutionFinished();
        }

        protected virtual void OnExecutionFinished()
        {
        }
    }
}
