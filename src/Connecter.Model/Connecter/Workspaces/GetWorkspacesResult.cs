/*
 * Holds the outcome of fetching hosted workspaces; the private constructor limits creation to the
 * two factories, so a Canceled result always has null Workspaces.
 */
using System.Collections.Generic;
using Connecter.Teamwork;

namespace Connecter.Workspaces
{
    internal class GetWorkspacesResult
    {
        public bool IsCancelled { get; private set; }
        public IEnumerable<IHostedTeamworkWorkspace> Workspaces { get; private set; }

        public static GetWorkspacesResult Canceled()
        {
            return new GetWorkspacesResult(null, true);
        }

        public static GetWorkspacesResult Successful(IEnumerable<IHostedTeamworkWorkspace> workspaces)
        {
            // Only the reference is stored, so a lazy sequence is enumerated by whoever reads
            // Workspaces, not here.
            return new GetWorkspacesResult(workspaces, false);
        }

        private GetWorkspacesResult(IEnumerable<IHostedTeamworkWorkspace> workspaces, bool isCancelled)
        {
            Workspaces = workspaces;
            IsCancelled = isCancelled;
        }

    }
}
