/*
 * Bundles what is needed to access a Teamwork workspace: the user, the workspace, an application
 * GUID string and a flag for saving events, all fixed at construction.
 */
namespace Connecter.Teamwork
{
	public class TeamworkWorkspaceAccessData
	{
		public ITeamworkWorkspaceUser User { get; private set; }
		public ITeamworkWorkspace Workspace { get; private set; }
		public string ApplicationGUID { get; private set; }
		public bool SaveEvents { get; private set; }

		public TeamworkWorkspaceAccessData(ITeamworkWorkspaceUser user, ITeamworkWorkspace workspace, string applicationGUID, bool saveEvents)
		{
			User = user;
			Workspace = workspace;
			ApplicationGUID = applicationGUID;
			SaveEvents = saveEvents;
		}
	}
}
