/*
 * Keeps a per-workspace history of finished preview-generation actions in a SQLite file under the
 * component directory. Initialize creates that file from an embedded resource. Each row holds the
 * action's Guid, a workspace id, the JSON of its state-representing action and its finish date.
 * Every public operation first takes one shared AsyncLock, so reads, inserts, trimming and
 * clearing run one at a time. Failures are logged on a background task instead of thrown; only
 * cancellation in GetStatesAsync reaches the caller.
 */
using System;
using sybelio.IO;
using System.Linq;
using System.Threading;
using sybelio;
using System.Collections.Generic;
using Connecter.Threading;
using System.Threading.Tasks;
using Connecter.DataAccess;
using sybelio.Diagnostics;
using Connecter.Teamwork;
using Connecter.Components.Properties;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    /// <summary>
    /// Stores last finished actions.
    /// </summary>
    internal class FinishedActionsStorage
    {
        private const string DbName = "Actions";
        private const string GuidFieldName = "Guid";

        private const string DateFieldName = "Date";
        private const string ActionFieldName = "Action";
        private const string WorkspaceIDFieldName = "WorkspaceID"; //every workspace has its own actions, if is teamwork - work guid, if is local - its path
        /// <summary>
        /// Row cap applied per workspace by ReduceActionsCount.
        /// </summary>
        private const int MaxActionsToStoreCount = 100;
        private const int NumberOfDaysToStoreActions = 30;

        private readonly IFileSystem mFileSystem;
        private readonly ISQLiteUtil mSQLiteUtil;
        private readonly ISettingsManager mSettingsManager;

        private readonly string mDbFilePath;
        private readonly AsyncLock mOperationsLock = new AsyncLock();
        #region constructor

        public FinishedActionsStorage(IFileSystem fileSystem, ISQLiteUtil sQLiteUtill, ISettingsManager settingsManager)
        {
            mFileSystem = fileSystem;
            mSQLiteUtil = sQLiteUtill;
            mSettingsManager = settingsManager;
            // Resolved once here; every query below opens this same file path.
            mDbFilePath = settingsManager.GetComponentDirectory("GeneratePreviewsWithStudios").GetFilePath("FinishedActionsStore.dcdb").FullPath;
        }

        #endregion

        #region initialization

        /// <summary>
        /// Initialized the DB to use it.
        /// </summary>
        public async void Initialize()
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                try
                {                    
                    // Writes the embedded ActionsStorage resource as the starting database only
                    // when the file is absent, so an existing history survives restarts.
                    mFileSystem.CreateFileIfNotExists(mDbFilePath.ToFilePath(), Resources.ActionsStorage);
                }
                catch (Exception e)
                {
                    // The error is logged on a thread-pool task and swallowed, so the caller
                    // cannot tell whether the file exists afterwards.
                    Task.Run(() => Log.Error(e, "Error while creating databse"));
                }
            }
        }
        #endregion

        public async Task ReduceActionsCollectionIfNecessaryAsync()
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                try
                {
                    ReduceActionsCount();
                    // Unlike the count trimming above, this call gets no workspace filter: it
                    // receives today's date and the 30-day span and applies to rows of every
                    // workspace.
                    mSQLiteUtil.DeleteEntriesInDateInterval(mDbFilePath, DbName, SqlFieldValuePair.Date(DateFieldName, DateTime.Today), NumberOfDaysToStoreActions);
                }
                catch (Exception e)
                {
                    Task.Run(() => Log.Error(e, "Error while creating databse"));
                }
            }
        }

        public async Task<IEnumerable<Guid>> GetGuidsAsync()
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                try
                {
                    var databaseDtoEnumerable = mSQLiteUtil.GetObjectsFromTable(mDbFilePath, DbName, GuidFieldName);
                    // No workspace filter is used here, so Guids of all stored rows are returned.
                    // ToArray materializes them before the lock is released. On any error the
                    // method falls through to the empty result below.
                    return databaseDtoEnumerable.Select(s => s.GetPropertyValueString(GuidFieldName).ToGuid()).ToArray();
                }
                catch (Exception e)
                {
                    Task.Run(() => Log.Error(e, "Error while creating databse"));
                }
            }
            return Enumerable.Empty<Guid>();
        }

        public async Task<IEnumerable<GeneratePreviewWithStudioActionState>> GetStatesAsync(CancellationToken cancellation)
        {
            using (await mOperationsLock.AcquireLockAsync(cancellation).ConfigureAwait(false))
            {
                try
                {
                    string workspaceId = GetWorkspaceID();
                    var workspaceIdFilter = SqlFieldValuePair.String(WorkspaceIDFieldName, workspaceId);
                    var databaseDtoEnumerable = mSQLiteUtil.GetObjectsFromTable(mDbFilePath, DbName, ActionFieldName, workspaceIdFilter);
                    // Cancellation is checked only after the query returns. The rethrow below lets
                    // it escape, while other errors give an empty sequence.
                    cancellation.ThrowIfCancellationRequested();
                    return databaseDtoEnumerable.Select(s => JSONSerializer.Instance.DeserializeFromString<GeneratePreviewWithStudioActionState>(s.GetPropertyValueString(ActionFieldName))).ToArray();
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    Task.Run(() => Log.Error(e, "Error while creating databse"));
                }
            }
            return Enumerable.Empty<GeneratePreviewWithStudioActionState>();
        }

        public async Task AddAsync(GeneratePreviewWithStudioAction action)
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                try
                {                    
                    string workspaceId = GetWorkspaceID();
                    // Only the state-representing form is serialized, and this JSON is what
                    // GetStatesAsync later deserializes as GeneratePreviewWithStudioActionState.
                    IGeneratePreviewsAction stateRepresentingAction = action.GetStateRepresentingAction();
                    string serializedActions = JSONSerializer.Instance.SerializeToString(stateRepresentingAction);

                    mSQLiteUtil.Insert(mDbFilePath, DbName,                                            
                        SqlFieldValuePair.Guid(GuidFieldName, action.Guid),
                        SqlFieldValuePair.String(WorkspaceIDFieldName, workspaceId),
                        SqlFieldValuePair.String(ActionFieldName, serializedActions),
                        SqlFieldValuePair.Date(DateFieldName, action.FinishedAt));
                }
                catch (Exception e)
                {
                    Task.Run(() => Log.Error(e, "Error while creating databse"));
                }
            }
        }

        /// <summary>
        /// Expects mOperationsLock to be held; it is called only from
        /// ReduceActionsCollectionIfNecessaryAsync.
        /// </summary>
        private void ReduceActionsCount()
        { 
            string workspaceId = GetWorkspaceID();            
            var filterWithWorkspaceID = SqlFieldValuePair.String(WorkspaceIDFieldName, workspaceId);

            int docCount = mSQLiteUtil.GetRowsCount(mDbFilePath, DbName, filterWithWorkspaceID);
            // Example: with 130 rows for the workspace, 130 - 100 + 1 = 31 goes to GetMaxID, and
            // this workspace's rows with an id below the returned id are deleted. At 100 rows or
            // fewer nothing happens.
            if (docCount > MaxActionsToStoreCount)
            {
                int maxId = mSQLiteUtil.GetMaxID(mDbFilePath, DbName, docCount - MaxActionsToStoreCount + 1, filterWithWorkspaceID);
                mSQLiteUtil.DeleteObjectsWithIdLessThan(mDbFilePath, DbName, maxId, filterWithWorkspaceID);
            }
        }

        public async Task ClearAsync()
        {
            using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                try
                {
                    string workspaceId = GetWorkspaceID();
                    var filterWithWorkspaceID = SqlFieldValuePair.String(WorkspaceIDFieldName, workspaceId);
                    // Removes only the active workspace's rows; other workspaces keep their
                    // history.
                    mSQLiteUtil.Delete(mDbFilePath, DbName, filterWithWorkspaceID);
                }
                catch (Exception e)
                {
                    Task.Run(() => Log.Error(e, "Error while clearig databse"));
                }
            }
        }

        private string GetWorkspaceID()
        {
            // Hosted teamwork workspaces are keyed by their Guid text.
            if (mSettingsManager.ActiveWorkspace.WorkspaceType == WorkspaceType.HostedTeamwork)
            {
                return ((IHostedTeamworkWorkspace)mSettingsManager.ActiveWorkspace).Guid.ToString();
            }
            // Lower-casing makes locations that differ only in letter case share the same rows.
            return mSettingsManager.ActiveWorkspace.Location.ToLower();
        }
    }
}
