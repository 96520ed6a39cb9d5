/*
 * Entry point for the two workspace operations. Each call builds a fresh create or move action
 * sequence and runs it with the caller's subscription and context, so nothing carries over between
 * calls.
 */
namespace Connecter.Workspace.Core
{
    public class WorkspaceManager : IWorkspaceManager
    {
        #region IWorkspaceManager implem
        
        /// <summary>
        /// For creation the context may hold a null current workspace.
        /// </summary>
        public void CreateNewConnecterWorkspace(WorkspaceSubscription subscription, ActionContext context)
        {
            CreateWorkspaceActionSequence actionSequence = new CreateWorkspaceActionSequence();
            actionSequence.ExecuteActions(subscription, context);
        }

        public void MoveConnecterWorkspace(WorkspaceSubscription subscription, ActionContext context)
        {
            MoveWorkspaceActionSequence actionSequence = new MoveWorkspaceActionSequence();
            actionSequence.ExecuteActions(subscription, context);
        }

        #endregion
    }
}
