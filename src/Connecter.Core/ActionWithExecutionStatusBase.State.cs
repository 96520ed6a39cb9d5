using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;

namespace Connecter
{
    /// <summary>
    /// The state half of the action: status, timestamps and activity history. Status changes raise
    /// StatusChanged and new activities raise ActivityChanged, both outside the lock.
    /// </summary>
    public abstract partial class ActionWithExecutionStatusBase
    {
        private readonly object mStateLock = new object();
        private ActionExecutionStatus mStatus = ActionExecutionStatus.NotRunning;
        private bool mIsCancelRequested;
        private ImmutableList<ProcessActivity> mActivityHistory = ImmutableList<ProcessActivity>.Empty;

        protected ActionWithExecutionStatusBase()
        {
            Guid = Guid.NewGuid();
            CreatedAt = DateTime.Now;
        }

        public Guid Guid { get; private set; }

        public DateTime CreatedAt { get; private set; }

        public abstract string Description { get; }

        public abstract IEnumerable<string> Permissions { get; }

        public ActionExecutionStatus Status
        {
            get { return mStatus; }
            private set
            {
                lock (mStateLock)
                {
                    if (mStatus == value) return;
                    mStatus = value;
                }
                StatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string StatusMessage { get; private set; }

        public DateTime StartedAt { get; private set; }

        public DateTime FinishedAt { get; private set; }

        public string ActivityMessage { get; private set; }

        public IReadOnlyList<ProcessActivity> ActivityHistory { get { return mActivityHistory; } }

        public event EventHandler StatusChanged;

        public event EventHandler ActivityChanged;

        /// <summary>
        /// Called when the work throws, after the failed status message is set.
        /// </summary>
        protected virtual void OnExecutionFailed(Exception ex) { }

        /// <summary>
        /// Records a step of the work; it becomes the ActivityMessage and is added to the history.
        /// </summary>
        protected void AddActivity(string message)
        {
            lock (mStateLock)
            {
                mActivityHistory = mActivityHistory.Add(ProcessActivity.Now(message));
                ActivityMessage = message;
            }
            ActivityChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only an action that has not started can be cancelled: the running work takes no
        /// cancellation.
        /// </summary>
        public Task<bool> CanBeCancelledAsync()
        {
            lock (mStateLock)
            {
                return Task.FromResult(mStatus == ActionExecutionStatus.NotRunning);
            }
        }

        /// <summary>
        /// A cancel before the start keeps the action from running; ExecuteAsync then reports it
        /// as cancelled.
        /// </summary>
        public Task<bool> TryCancelAsync()
        {
            lock (mStateLock)
            {
                if (mStatus != ActionExecutionStatus.NotRunning)
                    return Task.FromResult(false);

                mIsCancelRequested = true;
                return Task.FromResult(true);
            }
        }

        Task<bool> IActionWithExecutionStatusBaseImpl.TryChangeStatusToRunningIfNotCancelledAsync()
        {
            return TryChangeStatusToRunningIfNotCancelledAsync();
        }

        private Task<bool> TryChangeStatusToRunningIfNotCancelledAsync()
        {
            lock (mStateLock)
            {
                if (mIsCancelRequested || mStatus != ActionExecutionStatus.NotRunning)
                    return Task.FromResult(false);

                mStatus = ActionExecutionStatus.Running;
            }
            StatusChanged?.Invoke(this, EventArgs.Empty);
            return Task.FromResult(true);
        }
    }
}
