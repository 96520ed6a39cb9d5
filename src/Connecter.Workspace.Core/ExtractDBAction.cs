// Written for the build: the action of CreateWorkspaceActionSequence that has Connecter put the
// user database into the new workspace (Connecter's CreateNewWorkspaceAction in 013 answers
// ExtractUserDB with Success or Fail).
using System;
using System.IO;
using Connecter.IPC.Contracts;

namespace Connecter.Workspace.Core
{
    internal class ExtractDBAction : ActionBase
    {
        public override string Name
        {
            get { return WorkspaceActions.ExtractDB; }
        }

        public override string DisplayMessage
        {
            get { return ActionMessages.ExtractingDatabase; }
        }

        protected override void OnExecute(WorkspaceOperation operation, ActionContext context)
        {
            var response = ActionsHelper.SendMessageToConnecter(IPCMessages.ExtractUserDB);
            if (!IPCMessageResponse.Success.Equals(response))
            {
                throw new WorkspaceManagementException("Connecter could not create the workspace database: " + response);
            }

            var database = context.NewWorkspace.UserDatabase.FullPath;
            if (!FileSystem.FileExists(database))
            {
                throw new DatabaseNotFoundException(string.Format("Cannot find new workspace main database {0}", database));
            }
        }

        protected override bool OnIsExceptionExpected(Exception ex)
        {
            return ex is TimeoutException || ex is IOException;
        }
    }
}
