/*
 * Contract for tracking which applications are connected to a workspace: checking for a free user
 * slot, registering or refreshing a connection with an expiry, and removing it.
 */
using Connecter.IO;
using System;

namespace Connecter.Teamwork.Serverless.DataAccess
{
    public interface IActiveWorkspaceConnectionsDataProvider
    {
        bool HasAvailableUserSlots(DirectoryPath workspacePath, Guid applicationGuid);
        void RegisterOrUpdateActiveConnection(DirectoryPath workspacePath, Guid applicationGuid, string userName, int activeConnectionExpirationPeriodInMinutes);
        void RemoveActiveConnection(DirectoryPath workspacePath, Guid applicationGuid);
    }
}
