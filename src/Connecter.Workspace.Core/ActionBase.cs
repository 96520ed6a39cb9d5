// Written for the build: the base of the workspace actions of 038 (CopyWorkspaceAction ...), from
// what they override and use.
using System;
using sybelio.IO;

namespace Connecter.Workspace.Core
{
    /// <summary>
    /// One workspace action. It hears when the whole operation has finished, so it can hold what
    /// it took (a lock) across the actions that follow it.
    /// </summary>
    public abstract class ActionBase : IExecutableAction
    {
        protected ActionBase()
        {
            FileSystem = new sybelio.IO.FileSystem();
        }

        public abstract string Name { get; }

        public abstract string DisplayMessage { get; }

        protected IFileSystem FileSystem { get; private set; }

        public void Execute(WorkspaceOperation operation, ActionContext context)
        {
            // Subscribed before the work starts, so what a failing action took is released too.
            context.OperationFinished += OnContextOperationFinished;
            OnExecute(operation, context);
        }

        /// <summary>
        /// Workspace management errors are always expected; each action adds its own.
        /// </summary>
        public bool IsExceptionExpected(Exception ex)
        {
            return ex is WorkspaceManagementException || OnIsExceptionExpected(ex);
        }

        protected abstract void OnExecute(WorkspaceOperation operation, ActionContext context);

        protected virtual bool OnIsExceptionExpected(Exception ex)
        {
            return false;
        }

        /// <summary>
        /// Called once when the operation this action ran in has finished; action is the one that
        /// ended it.
        /// </summary>
        protected virtual void OnWorkspaceOperationFinished(ActionBase action, ActionContext context)
        {
        }

        private void OnContextOperationFinished(object sender, WorkspaceOperationFinishedEventArgs e)
        {
            var context = (ActionContext)sender;
            context.OperationFinished -= OnContextOperationFinished;
            OnWorkspaceOperationFinished(e.Action as ActionBase, context);
        }
    }
}
