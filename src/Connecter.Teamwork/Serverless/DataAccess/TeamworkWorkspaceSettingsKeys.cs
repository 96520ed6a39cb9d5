/*
 * Key strings that identify the password hash, version, GUID and user-limit rows in the workspace
 * settings table that the metadata provider reads and writes.
 */
namespace Connecter.Teamwork.Serverless.DataAccess
{
    internal static class TeamworkWorkspaceSettingsKeys
    {
        public static string WorkspacePassword = "WorkspacePassword";
        public static string WorkspaceVersion = "WorkspaceVersion";
        public static string WorkspaceGuid = "WorkspaceGuid";
        public static string WorkspaceUsersLimit = "soldedex";
    }
}
