using System.Collections.Generic;

namespace Connecter.Teamwork.HostedWorkspace
{
    /// <summary>
    /// The service's answer about one user in one workspace: access status, permissions, the seat
    /// limit and the workspace's current connection details.
    /// </summary>
    internal class UserWorkspaceStatus
    {
        public HostedWorkspaceStatus Status { get; set; }
        public Permissions Permissions { get; set; }
        public IEnumerable<CustomPermissionsInfo> CustomPermissions { get; set; }
        public int max_accounts { get; set; }
        public WorkspaceInfo Workspace { get; set; }
        /// <summary>
        /// Null when the server is older and does not send it.
        /// </summary>
        public AccountAuthenticationInfo account_info { get; set; }
    }
}
