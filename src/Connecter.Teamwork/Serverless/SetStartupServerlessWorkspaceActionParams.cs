using System;

namespace Connecter.Teamwork.Serverless
{
    /// <summary>
    /// Parameters holder for <see cref="SetStartupServerlessWorkspaceAction"/> class.
    /// </summary>
    internal class SetStartupServerlessWorkspaceActionParams
    {
        /// <summary>
        /// Gets GUID of the application being executed.
        /// </summary>
        public Guid ApplicationGUID { get; private set; }

        /// <summary>
        /// Gets workspace to verify.
        /// </summary>
        public IServerlessTeamworkWorkspace Workspace { get; private set; }

        /// <summary>
        /// Initializes new instance of <see cref="SetStartupServerlessWorkspaceActionParams"/> class.
        /// </summary>
        /// <param name="applicationGuid">GUID of the application being launched.</param>
        /// <param name="workspace">Workspace to set.</param>
        public SetStartupServerlessWorkspaceActionParams(Guid applicationGuid, IServerlessTeamworkWorkspace workspace)
        {
            // Only stored here; the startup action passes it to the user-slot check for the
            // workspace.
            ApplicationGUID = applicationGuid;
            // Workspace whose folder, main database and saved connection the startup action checks
            // before making it the startup one.
            Workspace = workspace;
        }
    }
} // namespace Connecter.Teamwork.Serverless
