using Connecter.IO;
using System;
using System.Linq;

namespace Connecter.Teamwork.Serverless.DataAccess
{
    /// <summary>
    /// Gets and set info about a teamwork workspace.
    /// </summary>
    internal interface IWorkspaceMetadataProvider
    {
        #region Public methods

        /// <summary>
        /// Returns true if the workspace with the provided path has a password.
        /// </summary>
        bool HasPassword(DirectoryPath workspacePath);

        /// <summary>
        /// Sets a workspace password for the workspace with the provided path.
        /// </summary>
        void SetPassword(DirectoryPath workspacePath, string workspacePassword);

        /// <summary>
        /// Returns true if the workspace password matches the stored one.
        /// </summary>
        /// <returns></returns>
        bool CheckPassword(DirectoryPath workspacePath, string workspacePassword);

        /// <summary>
        /// Try get version from workspace management database.
        /// </summary>
        bool TryGetVersion(Connecter.IO.DirectoryPath workspacePath, out long version);

        /// <summary>
        /// Set the given version in workspace management database.
        /// </summary>
        void SetVersion(Connecter.IO.DirectoryPath workspacePath, long version);

        /// <summary>
        /// Get the GUID from the workspace management database.
        /// </summary>
        bool TryGetGuid(Connecter.IO.DirectoryPath workspacePath, out Guid workspaceGuid);

        /// <summary>
        /// Sets the GUID in the metadata database.
        /// </summary>
        void SetGuid(Connecter.IO.DirectoryPath workspacePath, Guid workspaceGuid);

        /// <summary>
        /// Returns true if this workspace has a user limit.
        /// </summary>
        bool HasMaxUsersLimit(Connecter.IO.DirectoryPath workspacePath);

        /// <summary>
        /// Returns the user limit.
        /// </summary>
        MaxUsersLimitResult GetMaxUsersLimit(Connecter.IO.DirectoryPath workspacePath);

        /// <summary>
        /// Sets the max user limit to the default value <see cref="ServerlessTeamworkModuleSettings.MaxUsersCount"/>.
        /// </summary>
        void SetMaxUsersCount(Connecter.IO.DirectoryPath workspacePath);

        /// <summary>
        /// Removes the user limit, so HasMaxUsersLimit reports false afterwards.
        /// </summary>
        void RemoveMaxUsersLimit(DirectoryPath workspacePath);
        #endregion
    }
}
