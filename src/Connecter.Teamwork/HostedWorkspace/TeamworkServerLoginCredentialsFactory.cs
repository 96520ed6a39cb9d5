/*
 * Builds server login credentials from workspace info, encrypting its plain-text password with the
 * given entropy.
 */
namespace Connecter.Teamwork.HostedWorkspace
{
	internal static class TeamworkServerLoginCredentialsFactory
	{
		public static TeamworkServerLoginCredentials FromWorkspaceInfo(WorkspaceInfo workspaceInfo, byte[] passwordEntropy)
		{
			return new TeamworkServerLoginCredentials(
				workspaceInfo.server,
				workspaceInfo.port,
				workspaceInfo.database_user,
				HosteamTeamworkPasswordFactory.Create(workspaceInfo.password, passwordEntropy),
				workspaceInfo.use_ssl);
		}
	}
}
