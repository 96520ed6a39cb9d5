/*
 * Passes the action that ended an operation to OperationFinished subscribers;
 * ActionContext.EndOperation creates it.
 */
using System;

namespace Connecter.Workspace.Core
{
    /// <summary>
    /// Workspace operation event args.
    /// </summary>
    public class WorkspaceOperationFinishedEventArgs : EventArgs
    {
        public IAction Action { get; private set; }

        public WorkspaceOperationFinishedEventArgs(IAction action)
        {
            Action =  action;
        }
    }    
}
