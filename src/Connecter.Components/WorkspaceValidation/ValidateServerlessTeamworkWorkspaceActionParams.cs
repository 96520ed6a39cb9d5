/*
 * Holds the serverless teamwork workspace that ValidateServerlessTeamworkWorkspaceAction validates
 * and whose WorkspacePath appears in its fix instructions.
 */
using Connecter.Teamwork;

namespace Connecter.Components.WorkspaceValidation
{
    class ValidateServerlessTeamworkWorkspaceActionParams
    {
        public IServerlessTeamworkWorkspace Workspace { get; private set; }

        public ValidateServerlessTeamworkWorkspaceActionParams(IServerlessTeamworkWorkspace workspace)
        {
            Workspace = workspace;
        }

    }
}
