using System.Collections.Generic;
using Connecter.Teamwork;

namespace Connecter.ViewModels.Workspaces
{
    /// <summary>
    /// Specifies the result of a workspace retrieval operation.
    /// </summary>
    internal class GetWorkspacesResult
    {
        /// <summary>
        /// Creates a new result that indicates that a workspace retrieval operation was cancelled.
        /// </summary>
        public static GetWorkspacesResult Canceled()
        {
            // Workspaces is null on cancel and not an empty sequence, so callers must test
            // IsCancelled before enumerating.
            return new GetWorkspacesResult(null, true);
        }

        /// <summary>
        /// Creates a new result that indicates that a workspace retrieval operation was successful.
        /// </summary>
        /// <param name="workspaces">The retrieved workspaces. Can be empty, but not null.</param>
        public static GetWorkspacesResult Successful(IEnumerable<IHostedTeamworkWorkspace> workspaces)
        {
            // The sequence is stored as given and is not copied, so a lazy enumerable is evaluated
            // each time it is enumerated.
            return new GetWorkspacesResult(workspaces, false);
        }

        /// <summary>
        /// true if the operation has been cancelled; otherwise false.
        /// </summary>
        public bool IsCancelled { get; private set; }

        /// <summary>
        /// The retrieved workspaces.
        /// </summary>
        public IEnumerable<IHostedTeamworkWorkspace> Workspaces { get; private set; }

        /// <summary>
        /// This is private so that only the two factory methods decide how Workspaces and the
        /// cancel flag are paired.
        /// </summary>
        private GetWorkspacesResult(IEnumerable<IHostedTeamworkWorkspace> workspaces, bool isCancelled)
        {
            this.Workspaces = workspaces;
            this.IsCancelled = isCancelled;
        }
    }
}
