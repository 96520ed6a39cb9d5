/*
 * Holds a user's numeric ID and name, set once in the constructor and read-only afterwards.
 */
namespace Connecter
{
	public sealed class HostedTeamworkWorkspaceUserInfo
	{
		public long UserID { get; private set; }
		public string UserName { get; private set; }

		public HostedTeamworkWorkspaceUserInfo(long userID, string userName)
		{
			UserID = userID;
			UserName = userName;
		}
	}
}
