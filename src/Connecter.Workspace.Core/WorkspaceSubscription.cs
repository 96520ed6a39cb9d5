// Written for the build: what the caller of WorkspaceManager hears of a running operation.
using System;

namespace Connecter.Workspace.Core
{
    /// <summary>
    /// Callbacks for the progress of one workspace operation; either may be null.
    /// </summary>
    public class WorkspaceSubscription
    {
        private readonly Action<IAction> mOnActionStarted;
        private readonly Action<IAction, Exception> mOnActionFailed;

        /// <param name="onActionStarted">Called before each action runs (its DisplayMessage is what to show).</param>
        /// <param name="onActionFailed">Called when an action failed in an expected way; the operation stops there.</param>
        public WorkspaceSubscription(Action<IAction> onActionStarted, Action<IAction, Exception> onActionFailed)
        {
            mOnActionStarted = onActionStarted;
            mOnActionFailed = onActionFailed;
        }

        internal void NotifyActionStarted(IAction action)
        {
            mOnActionStarted?.Invoke(action);
        }

        internal void NotifyActionFailed(IAction action, Exception exception)
        {
            mOnActionFailed?.Invoke(action, exception);
        }
    }
}
