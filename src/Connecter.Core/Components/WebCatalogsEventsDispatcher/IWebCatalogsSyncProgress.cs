/*
 * Read-only snapshot of web catalog sync progress: pending and running change syncs, the synced
 * asset count, errors, the current syncer and the sync history. IOperationInfo describes the
 * current operation, with a start time that may be null.
 */
namespace Connecter.Components.WebCatalogsEventsDispatcher
{
    using System;
    using System.Collections.Generic;

    using Connecter.Teamwork;

    public interface IWebCatalogsSyncProgress
    {
        bool HasChangesToSync { get; }

        bool IsSyncingChanges { get; }

        int SyncedAssetsCount { get; }

        bool HasErrors { get; }

        SyncerInfo CurrentSyncer { get; }

        IOperationInfo OperationInfo { get; }

        IEnumerable<SyncHistoryEntry> SyncHistory { get; }
    }

    public interface IOperationInfo
    {
        DateTime? StartTime { get; }

        string StatusMessage { get; }

        string CurrentAction { get; }
    }
}
