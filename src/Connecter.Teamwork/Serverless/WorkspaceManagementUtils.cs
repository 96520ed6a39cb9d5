/*
 * Extension methods that give a workspace's management folder, its WorkspaceManagement child
 * directory, and the WorkspaceUsers folder inside that; the metadata database file lives in the
 * management folder.
 */
using Connecter.IO;

namespace Connecter.Teamwork.Serverless
{
    internal static class WorkspaceManagementUtils
    {
        public static DirectoryPath GetWorkspaceManagementFolderPath(this DirectoryPath workspacePath)
        {
            return workspacePath.GetChildDirectoryPath("WorkspaceManagement");
        }

        public static DirectoryPath GetUsersFolderPath(this DirectoryPath workspacePath)
        {
            return workspacePath.GetWorkspaceManagementFolderPath().GetChildDirectoryPath("WorkspaceUsers");
        }
    }
}
