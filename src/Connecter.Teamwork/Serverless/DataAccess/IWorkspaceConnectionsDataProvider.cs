using System.Collections.Generic;

namespace Connecter.Teamwork.Serverless.DataAccess
{
    /// <summary>
    /// Provides information about the identity of the local teamwork workspace with the remote workspace.
    /// </summary>
    public interface IWorkspaceConnectionsDataProvider
    {
        #region Public methods

        /// <summary>
        /// Returns true if a <see cref="TeamworkWorkspaceConnection"/> object with the provided workspace path exists.
        /// </summary>
        bool Exists(Connecter.IO.DirectoryPath workspacePath);

        /// <summary>
        /// Gets all connections.
        /// </summary>
        IEnumerable<TeamworkWorkspaceConnection> GetAll();

        /// <summary>
        /// Tries to get the connection to a workspace.
        /// </summary>
        bool TryGet(Connecter.IO.DirectoryPath workspacePath, out TeamworkWorkspaceConnection connection);

        /// <summary>
        /// Returns false when no last active connection is stored.
        /// </summary>
        bool TryGetLastActiveConnection(out TeamworkWorkspaceConnection connection);

        /// <summary>
        /// Adds a new workspace connection.
        /// </summary>
        void Add(TeamworkWorkspaceConnection connection);

        /// <summary>
        /// Removes the connection with the given workspace connection info.
        /// Does nothing if nothing is removed.
        /// </summary>
        void Remove(TeamworkWorkspaceConnection connection);

        /// <summary>
        /// Updates the values of the connection with the same guid as the specified one.
        /// </summary>
        bool Update(TeamworkWorkspaceConnection connection);

        /// <summary>
        /// Records the connection to return later from TryGetLastActiveConnection.
        /// </summary>
        void SetLastActiveConnection(TeamworkWorkspaceConnection connection);

        /// <summary>
        /// Clears the record, so TryGetLastActiveConnection returns false afterwards.
        /// </summary>
        void RemoveLastActiveConnection();
        #endregion
    }
}
