/*
 * Brings a hosted workspace's internal-build data up to date. It reads the workspace's stored
 * version and compares it with the highest version among the known updates. If the stored version
 * is older, it runs the updates from that version on. Any failure is logged and swallowed, so
 * startup goes on.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Teamwork.HostedWorkspace;
using sybelio.Diagnostics;

namespace Connecter.Teamwork
{
	internal class HostedTeamworkWorkspaceInitializer_InternalBuild
	{
		public static async Task PerformUpdatesAsync(HostedTeamworkWorkspace workspace)
		{
			try
			{
				var workspaceVersion = WorkspaceVersionReader.GetWorkspaceVersion(workspace, "InternalBuild.Version");
				var currentWorkspaceVersion = GetCurrentWorkspaceVersion();

				// An equal or newer stored version skips the update step.
				if (workspaceVersion < currentWorkspaceVersion)
				{
					await WorkspaceUpdates_InternalBuild.UpdateWorkspaceAsync(workspace, workspaceVersion).ConfigureAwait(false);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error while updating workspace");
			}
		}

		private static Version GetCurrentWorkspaceVersion()
		{
			// Max over an empty update list throws InvalidOperationException, which the caller's
			// catch logs.
			return WorkspaceUpdates_InternalBuild.GetWorkspaceUpdates().Max(u => u.Version);
		}
	}
}
