using Connecter.IO;
using System;

namespace Connecter.Teamwork.Serverless.DataAccess
{
    /// <summary>
    /// Registers and unregisters user active connections to teamwork backups in the 
    /// <see cref="ServerlessTeamworkModuleSettings.WorkspaceMetadataDatabaseName"/>.
    /// </summary>
    internal interface IActiveWorkspaceConnectionsDataProvider
    {
        /// <summary>
        /// Checked against the stored active connections for the workspace.
        /// </summary>
        bool HasAvailableUserSlots(DirectoryPath workspacePath, Guid applicationGuid);

        /// <summary>
        /// Expiry period in minutes, for example
        /// ServerlessTeamworkModuleSettings.ActiveConnectionExpirationPeriodInMinutes (10).
        /// </summary>
        void RegisterOrUpdateActiveConnection(DirectoryPath workspacePath, Guid applicationGuid, string userName, int activeConnectionExpirationPeriodInMinutes);

        void RemoveActiveConnection(DirectoryPath workspacePath, Guid applicationGuid);
    }
}
