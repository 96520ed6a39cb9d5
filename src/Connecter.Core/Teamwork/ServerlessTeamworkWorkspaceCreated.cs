/*
 * Domain event carrying a serverless workspace and a user, both set only in the constructor.
 */
namespace Connecter.Teamwork
{
	public class ServerlessTeamworkWorkspaceCreated : IDomainEvent
	{
		public IServerlessTeamworkWorkspace Workspace { get; private set; }
		public ITeamworkWorkspaceUser User { get; private set; }
		public ServerlessTeamworkWorkspaceCreated(IServerlessTeamworkWorkspace workspace, ITeamworkWorkspaceUser user)
		{
			Workspace = workspace;
			User = user;
		}
	}
}
