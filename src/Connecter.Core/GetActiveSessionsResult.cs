/*
 * Reports the outcome of a query for active workspace sessions: either the workspace could not be
 * reached, with no sessions, or it was reached with the given sessions. The constructor is
 * private, so instances come only from the two static factories.
 */
using System.Collections.Immutable;

namespace Connecter
{
	public sealed class GetActiveSessionsResult
	{
		/// <summary>
		/// One shared instance holds an explicitly empty array, not a default one, and
		/// WorkspaceNotAccesible returns this same object on every call.
		/// </summary>
		static readonly GetActiveSessionsResult msWorkspaceNotAccesible = new GetActiveSessionsResult(false, ImmutableArray<HostedTeamworkWorkspaceUserSession>.Empty);

		public static GetActiveSessionsResult WorkspaceNotAccesible() => msWorkspaceNotAccesible;

		public static GetActiveSessionsResult Successful(ImmutableArray<HostedTeamworkWorkspaceUserSession> activeSessions) => new GetActiveSessionsResult(true, activeSessions);

		public bool IsWorkspaceAccessible { get; private set; }
		public ImmutableArray<HostedTeamworkWorkspaceUserSession> ActiveSessions { get; private set; }

		GetActiveSessionsResult(bool isWorkspaceAccessible, ImmutableArray<HostedTeamworkWorkspaceUserSession> activeSessions)
		{
			IsWorkspaceAccessible = isWorkspaceAccessible;
			ActiveSessions = activeSessions;
		}
	}
}
