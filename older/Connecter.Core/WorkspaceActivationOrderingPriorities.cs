/*
 * Activation priorities 10, 20 and 30 for hosted teamwork, serverless teamwork and personal
 * workspaces respectively.
 */
namespace Connecter
{
	public static class WorkspaceActivationOrderingPriorities 
    {
        public const double HostedTeamworkWorkspace = 10.0;

        public const double ServerlessTeamworkWorkspace = 20.0;

        public const double PersonalWorkspace = 30.0;
    }
}
