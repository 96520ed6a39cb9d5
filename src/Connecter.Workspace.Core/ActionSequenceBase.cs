// Written for the build: the base of the action sequences of 038 (MoveWorkspaceActionSequence,
// CreateWorkspaceActionSequence), from what they override and WorkspaceManager calls.
using System;
using System.Collections.Generic;

namespace Connecter.Workspace.Core
{
    /// <summary>
    /// Runs its actions in order; the first failure stops the sequence.
    /// </summary>
    public abstract class ActionSequenceBase
    {
        public abstract WorkspaceOperation WorkspaceOperation { get; }

        public abstract IEnumerable<IExecutableAction> Actions { get; }

        /// <summary>
        /// An expected failure is handed to the subscription, any other exception is rethrown. In
        /// both cases, and on success, the operation is ended on the context with the last action
        /// run, which lets every action that ran release what it holds.
        /// </summary>
        public void ExecuteActions(WorkspaceSubscription subscription, ActionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            IExecutableAction currentAction = null;
            try
            {
                foreach (var action in Actions)
                {
                    currentAction = action;
                    subscription?.NotifyActionStarted(action);
                    action.Execute(WorkspaceOperation, context);
                }
            }
            catch (Exception ex) when (currentAction != null && currentAction.IsExceptionExpected(ex))
            {
                subscription?.NotifyActionFailed(currentAction, ex);
            }
            finally
            {
                context.EndOperation(currentAction);
            }
        }
    }
}
