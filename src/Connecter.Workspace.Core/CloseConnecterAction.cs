// Written for the build: the action of MoveWorkspaceActionSequence that closes Connecter
// through the IPC (Connecter's MoveWorkspaceAction in 013 answers Close with OK).
using System;
using System.IO;
using Connecter.IPC.Contracts;

namespace Connecter.Workspace.Core
{
    /// <summary>
    /// Asks Connecter to shut down, so its workspace files can be moved.
    /// </summary>
    internal class CloseConnecterAction : ActionBase
    {
        public override string Name
        {
            get { return WorkspaceActions.CloseConnecterAction; }
        }

        public override string DisplayMessage
        {
            get { return ActionMessages.ClosingConnecter; }
        }

        protected override void OnExecute(WorkspaceOperation operation, ActionContext context)
        {
            var response = ActionsHelper.SendMessageToConnecter(IPCMessages.Close);
            if (!IPCMessageResponse.OK.Equals(response))
            {
                throw new WorkspaceManagementException("Connecter refused to close: " + response);
            }
        }

        /// <summary>
        /// Connecter not answering (not running, or closing without answering) is expected.
        /// </summary>
        protected override bool OnIsExceptionExpected(Exception ex)
        {
            return ex is TimeoutException || ex is IOException;
        }
    }
}
