using System;

namespace Connecter.Teamwork.Serverless
{
    /// <summary>
    /// Parameters holder for <see cref="DisconnectFromWorkspaceAction"/> action.
    /// </summary>
    internal class DisconnectFromWorkspaceActionParams
    {
		/// <summary>
		/// Gets GUID of the disconnecting application.
		/// </summary>
		public Guid ApplicationGuid { get; private set; }

		/// <summary>
		/// Gets workspace to disconnect from.
		/// </summary>
		public IServerlessTeamworkWorkspace Workspace { get; private set; }

        /// <summary>
        /// Initializes new instance of <see cref="DisconnectFromWorkspaceActionParams"/> class.
        /// </summary>
        /// <param name="applicationGuid">GUID of the disconnecting application.</param>
        /// <param name="workspace">Workspace to disconnect from.</param>
        public DisconnectFromWorkspaceActionParams(Guid applicationGuid, IServerlessTeamworkWorkspace workspace)
        {
            // Both values are stored as given; no null or empty check is made on the workspace or
            // the GUID.
            ApplicationGuid = applicationGuid;
            // The workspace reference is kept as passed, so later changes to that object are seen
            // through this holder.
            Workspace = workspace;
        }
    }
} // namespace Connecter.Teamwork.Serverless
