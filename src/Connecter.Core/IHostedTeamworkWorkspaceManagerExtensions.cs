/*
 * Adds an overload of GetWorkspacesForUserAsync that takes no cancellation token.
 */
using Connecter.Teamwork;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter
{
	public static class IHostedTeamworkWorkspaceManagerExtensions
	{
		public static Task<IEnumerable<IHostedTeamworkWorkspace>> GetWorkspacesForUserAsync(this IHostedTeamworkWorkspaceManager manager, IHostedTeamworkWorkspaceUser user)
		{
			// Passes CancellationToken.None, so the caller cannot cancel a lookup started this
			// way.
			return manager.GetWorkspacesForUserAsync(user, CancellationToken.None);
		}
	}
}
