/*
 * Maps each workspace type to its display name and returns an empty string for any value not
 * listed.
 */
namespace Connecter
{
	public static class WorkspaceTypeNameProvider
	{
		public static string GetTypeName(WorkspaceType workspaceType)
		{
			switch (workspaceType)
			{
				case WorkspaceType.Personal:
					return "Personal";
				case WorkspaceType.Teamwork:
					return "Shared";
				case WorkspaceType.HostedTeamwork:
					return "Server";
				default:
					return string.Empty;
			}
		}
	}
}
