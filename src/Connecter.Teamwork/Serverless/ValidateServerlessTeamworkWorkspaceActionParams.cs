using Connecter.IO;
using System.Threading;

namespace Connecter.Teamwork.Serverless
{
    /// <summary>
    /// Parameters for the <see cref="ValidateServerlessTeamworkWorkspaceAction"/> class.
    /// </summary>
    internal class ValidateServerlessTeamworkWorkspaceActionParams
    {
        /// <summary>
        /// Gets workspace to validate.
        /// </summary>
        public IServerlessTeamworkWorkspace Workspace { get; private set; }

        /// <summary>
        /// Gets cancellation token for the action.
        /// </summary>
        public CancellationToken Cancellation { get; private set; }

        /// <summary>
        /// Initializes new instance of <see cref="ValidateServerlessTeamworkWorkspaceActionParams"/> class.
        /// </summary>
        /// <param name="workspace">Workspace to validate.</param>
        /// <param name="cancellation">Cancellation token.</param>
        public ValidateServerlessTeamworkWorkspaceActionParams(IServerlessTeamworkWorkspace workspace, CancellationToken cancellation)
        {
            // Workspace whose shared databases are checked one by one under a read lock.
            Workspace = workspace;
            // Handed to each single-database validation so a long check can be stopped.
            Cancellation = cancellation;
        }
    }
} // namespace Connecter.Teamwork.Serverless
