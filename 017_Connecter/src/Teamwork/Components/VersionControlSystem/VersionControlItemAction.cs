using System;
using System.Collections.Generic;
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
    internal abstract class VersionControlItemAction : VersionControlItemActionStatusBase, IVersionControlItemAction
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

        protected sealed override void OnExecutionFinished(IVersionControlActionResult result)
        {
            OnExecutionFinished();
        }

        protected virtual void OnExecutionFinished()
        {
        }
    }
}
