/*
 * A file-based teamwork workspace exposing the paths to its local, shared-attributes, events,
 * management and shared databases.
 */
using System;
using System.Collections.Generic;

using Connecter.IO;

namespace Connecter.Teamwork
{
    public interface IServerlessTeamworkWorkspace : ITeamworkWorkspace, IFileSystemWorkspace
    {
        FilePath LocalDatabasePath { get; }
        FilePath SharedAttributesDatabasePath { get; }
        FilePath WorkspaceEventsDatabasePath { get; }
        FilePath WorkspaceManagementDatabasePath { get; }
        IEnumerable<FilePath> SharedDatabasePaths { get; }

        /// <summary>
        /// Both locks are returned as IDisposable, so a caller can scope each one with a using
        /// statement.
        /// </summary>
        IDisposable AcquireReadLock();
        IDisposable AcquireWriteLock();
    }
}
