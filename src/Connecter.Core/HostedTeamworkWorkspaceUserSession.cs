/*
 * Describes one connected session: its ID, the application version, the connection time and the
 * user, all set once in the constructor.
 */
using System;

namespace Connecter
{
	public sealed class HostedTeamworkWorkspaceUserSession
	{
		public long SessionID { get; private set; }
		public Version ApplicationVersion { get; private set; }
		/// <summary>
		/// Stored exactly as given. The constructor does not convert the value to UTC, so callers
		/// must pass a UTC time.
		/// </summary>
		public DateTime ConnectionTimeUTC { get; private set; }
		public HostedTeamworkWorkspaceUserInfo UserInfo { get; private set; }

		public HostedTeamworkWorkspaceUserSession(long sessionID, Version applicationVersion, DateTime connectionTimeUTC, HostedTeamworkWorkspaceUserInfo userInfo)
		{
			SessionID = sessionID;
			ApplicationVersion = applicationVersion;
			ConnectionTimeUTC = connectionTimeUTC;
			UserInfo = userInfo;
		}
	}
}
