/*
 * Immutable session settings for a hosted workspace: a session ID, access permissions and a list
 * of custom permission names.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Teamwork
{
	public class HostedWorkspaceConfiguration
	{
		public long SessionID { get; private set; }
		public WorkspaceAccessPermissions Permissions { get; private set; }
		public IEnumerable<string> CustomPermissions { get; private set; }

		/// <summary>
		/// Supplies an empty custom permission list, so CustomPermissions is not null for callers
		/// that use this overload.
		/// </summary>
		public HostedWorkspaceConfiguration(long sessionID, WorkspaceAccessPermissions permissons)
		: this(sessionID, permissons, Enumerable.Empty<string>())
		{
		}

		public HostedWorkspaceConfiguration(long sessionID, WorkspaceAccessPermissions permissons, IEnumerable<string> customPermissions)
		{
			SessionID = sessionID;
			Permissions = permissons;
			CustomPermissions = customPermissions;
		}
	}
}
