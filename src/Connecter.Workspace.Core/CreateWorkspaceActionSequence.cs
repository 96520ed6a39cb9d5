// Written for the build: the sequence WorkspaceManager.CreateNewConnecterWorkspace runs (Connecter
// starts the workspace manager program with /action=create and answers ExtractUserDB).
using System.Collections.Generic;

namespace Connecter.Workspace.Core
{
    /// <summary>
    /// Set of actions required to create a new workspace
    /// </summary>
    class CreateWorkspaceActionSequence : ActionSequenceBase
    {
        public override WorkspaceOperation WorkspaceOperation
        {
            get { return WorkspaceOperation.Create; }
        }

        public override IEnumerable<IExecutableAction> Actions
        {
            get
            {
                return new List<IExecutableAction>()
                    {
                        // There is no current workspace: only the new one is checked (and its
                        // folder made)
                        new ValidateWorkspacesAction(),
                        new SyncWorkspaceAction(WorkspaceType.NewWorkspace),
                        // Connecter extracts the database into the new workspace
                        new ExtractDBAction(),
                        new UpdateConnecterCfgAction()
                    };
            }
        }
    }
}
