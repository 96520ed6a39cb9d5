using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Teamwork.Serverless.DataAccess;
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Serverless
{
    /// <summary>
    /// Handles teamwork workspace updates.
    /// </summary>
    internal class TeamworkWorkspaceUpdater
    {
        #region Fields

        private readonly IFileSystem mFileSystem;
        private readonly IWorkspaceMetadataProvider mWorkspaceMetadataProvider;
        private int mCurrentWorkspaceVersion = -1;

        /// <summary>
        /// The version of the workspace.
        /// <list type="string">
        /// <item>2: Added Guild to Tags in main database.</item>
        /// <item>3: Removed 'PreviewThumbnails.dcdb' database.</item>
        /// <item>4: Added TagAttributes table to the main database.</item>
        /// <item>5: Added Guid to the Items table in the main database.</item>
        /// <item>6: Added Guid to the Previews table in the main database.</item>
        /// </list>
        /// </summary>
        public int CurrentWorkspaceVersion
        {
            get
            {
                // Computed once and cached; -1 marks "not yet computed". With no updates listed
                // the workspace is version 1, otherwise the highest update version, currently 6.
                if (mCurrentWorkspaceVersion == -1)
                {
                    var updates = GetWorkspaceUpdates();
                    if (!updates.Any())
                        mCurrentWorkspaceVersion = 1;
                    else
                        mCurrentWorkspaceVersion = updates.Max(u => u.Version);
                }

                return mCurrentWorkspaceVersion;
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Creates a new <see cref="TeamworkWorkspaceUpdater"/>.
        /// </summary>
        public TeamworkWorkspaceUpdater(IFileSystem fileSystem, IWorkspaceMetadataProvider workspaceMetadataProvider)
        {
            mFileSystem = fileSystem;
            mWorkspaceMetadataProvider = workspaceMetadataProvider;
        }

        /// <summary>
        /// Updates the workspace.
        /// </summary>
        /// <param name="workspace"></param>
        public void UpdateWorkspace(ServerlessTeamworkWorkspace workspace)
        {
            // The write lock is held for the whole upgrade so that no other access sees a
            // half-updated database.
            using(workspace.AcquireWriteLock())
            {
                var updates = GetWorkspaceUpdates();

                long workspaceVersion = 0;
                // A workspace with no stored version is treated as version 0, so every listed
                // update runs against it.
                if (!mWorkspaceMetadataProvider.TryGetVersion(workspace.WorkspacePath, out workspaceVersion))
                    workspaceVersion = 0;

                // Only updates newer than the stored version run, in ascending order. A workspace
                // at version 4 gets only the version 5 and 6 updates.
                foreach (var update in updates.Where(u => u.Version > workspaceVersion).OrderBy(u => u.Version))
                    update.UpdateWorkspace(workspace);

                // The stored version is set to the highest known update even if no update ran. If
                // an update throws, this line is not reached and the stored version stays as it
                // was.
                mWorkspaceMetadataProvider.SetVersion(workspace.WorkspacePath, CurrentWorkspaceVersion);
            }
        }

        /// <summary>
        /// Run post update actions (not required, they are silent).
        /// </summary>
        public void RunPostUpdateActions(ServerlessTeamworkWorkspace workspace) => 
            Task.Run(async () =>
            {
                try
                {
                    // Runs on a thread-pool task that the caller does not await. Each failure is
                    // logged and skipped, so one failing action does not stop the actions after
                    // it.
                    var postUpdateActions = GetPostUpdateActions();
                    foreach (var postUpdateAction in postUpdateActions)
                    {
                        try
                        {
                            await postUpdateAction.RunAsync(workspace).ConfigureAwait(false);
                        }
                        catch(Exception ex)
                        {
                            Log.Error(ex, "Error while applying post update action {0}", postUpdateAction.GetType().Name);
                        }
                    }
                }
                catch(Exception ex)
                {
                    // Catches failures outside the per-action handler so the background task never
                    // ends with an unobserved exception.
                    Log.Error(ex, "Error while applying post update actions");
                }
            });
        #endregion

        #region Non public methods

        /// <summary>
        /// Gets all the workspace updates in the order they should be applied.
        /// </summary>
        private IEnumerable<WorkspaceUpdate> GetWorkspaceUpdates() => new WorkspaceUpdate[]
        {
            new WorkspaceUpdateToVer2_AddGuildToTagsInMainDatabase(),
            new WorkspaceUpdateToVer3_RemovePreviewThumbnailsDatabase(mFileSystem),
            new WorkspaceUpdateToVer4_AddTagAttributesTableToMainDatabase(),
            new WorkspaceUpdateToVer5_AddGuidToItems(),
            new WorkspaceUpdateToVer6_AddGuidToPreviews(),
        };

        /// <summary>
        /// Gets all the post update actions in the order they should be run.
        /// </summary>
        private IEnumerable<PostUpdateAction> GetPostUpdateActions() => new[]
        {
            new UpdateEmtpyItemGuidsPostUpdateAction()
        };
        #endregion

        #region Nested classes

        /// <summary>
        /// Handles a single database update.
        /// </summary>
        private abstract class WorkspaceUpdate
        {
            /// <summary>
            /// The version the database gets updated to.
            /// </summary>
            public abstract int Version
            {
                get;
            }

            #region Public methods

            /// <summary>
            /// Updates the workspace (workspace path, database).
            /// </summary>
            /// <param name="workspace"></param>
            public void UpdateWorkspace(ServerlessTeamworkWorkspace workspace)
            {
                // Main database schema changes run before any file-level step of the same version.
                OnUpdateMainDatabase(workspace);
                OnUpdateWorkspace(workspace);
            }
            #endregion

            #region Non public methods

            /// <summary>
            /// Applies database updates to the main database
            /// </summary>
            private void OnUpdateMainDatabase(ServerlessTeamworkWorkspace workspace)
            {
                var updates = GetMainDatabaseUpdates();
                // Skipped when the version has no database updates. The database's own version
                // numbering is tracked separately from the workspace version.
                if (updates.Any())
                    DatabaseUpdater.ApplyUpdates(workspace.MainDatabasePath.FullPath, updates, false);
            }

            /// <summary>
            /// Gets the database updates to apply for version <see cref="Version"/> to the main database.
            /// </summary>
            protected virtual IEnumerable<IDatabaseUpdate> GetMainDatabaseUpdates() => Enumerable.Empty<IDatabaseUpdate>();

            /// <summary>
            /// Runs the workspace update.
            /// </summary>
            protected virtual void OnUpdateWorkspace(ServerlessTeamworkWorkspace workspace)
            {
            }
            #endregion
        }

        /// <summary>
        /// Post update actions (are not required and not blocking).
        /// </summary>
        private abstract class PostUpdateAction
        {
            /// <summary>
            /// Runs this action.
            /// </summary>
            public virtual Task RunAsync(ServerlessTeamworkWorkspace workspace) => Task.Run(() => OnRun(workspace));

            protected virtual void OnRun(ServerlessTeamworkWorkspace workspace)
            {
            }
        }

        private class WorkspaceUpdateToVer2_AddGuildToTagsInMainDatabase : WorkspaceUpdate
        {
            public override int Version => 2;

            #region Non public methods

            protected override IEnumerable<IDatabaseUpdate> GetMainDatabaseUpdates() => new[]
            {
                new UpdateToVer3_AddGuidToTags()
            };
            #endregion

            /// <summary>
            /// Workspace version 2 maps to database version 3. The database and workspace version
            /// numbers do not line up one to one.
            /// </summary>
            private class UpdateToVer3_AddGuidToTags : DatabaseUpdateBase
            {
                #region Public properties

                public override int Version => 3;
                #endregion

                #region Non public methods

                protected override bool OnUpdateDatabase(string databaseFullPath)
                {
                    // The column is added without a value. Every existing tag is then given a
                    // fresh guid below.
                    var updateSql = "ALTER TABLE Tags ADD COLUMN Guid text";
                    SQLiteUtil.ExecuteNonQuery(databaseFullPath, updateSql);

                    var data = SQLiteUtil.GetObjectsFromTable(databaseFullPath, "Tags");
                    foreach (var tag in data)
                    {
                        tag.SetPropertyValue("Guid", GuidGenerator.NewStringGuid());
                    }
                    SQLiteUtil.UpdateProperties(databaseFullPath, "Tags", data);
                    return true;
                }
                #endregion
            }
        }

        private class WorkspaceUpdateToVer3_RemovePreviewThumbnailsDatabase : WorkspaceUpdate
        {
            #region Fields

            private readonly IFileSystem mFileSystem;
            #endregion

            #region Public properties

            public override int Version => 3;
            #endregion

            #region Constructor

            public WorkspaceUpdateToVer3_RemovePreviewThumbnailsDatabase(IFileSystem fileSystem)
            {
                mFileSystem = fileSystem;
            }
            #endregion

            #region Non public methods

            /// <summary>
            /// Deletes the PreviewThumbnails.dcdb database.
            /// </summary>
            protected override void OnUpdateWorkspace(ServerlessTeamworkWorkspace workspace)
            {
                var previewThumbnailsDBPath = workspace.WorkspacePath.GetFilePath("PreviewThumbnails.dcdb");
                // Runs on each upgrade from below version 3.
                mFileSystem.DeleteFile(previewThumbnailsDBPath.FullPath);
            }
            #endregion
        }

        private class WorkspaceUpdateToVer4_AddTagAttributesTableToMainDatabase : WorkspaceUpdate
        {
            public override int Version => 4;

            protected override IEnumerable<IDatabaseUpdate> GetMainDatabaseUpdates() => new[]
            {
                new UpdateToVer4_AddTagAttributesTable()
            };

            #region Nested classes

            private class UpdateToVer4_AddTagAttributesTable : DatabaseUpdateBase
            {
                /// <summary>
                /// The version the database gets updated to.
                /// </summary>
                public override int Version => 4;

                protected override bool OnUpdateDatabase(string databaseFullPath)
                {
                    SQLiteUtil.ExecuteNonQuery(databaseFullPath, @"CREATE TABLE [TagAttributes](
                        [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL, 
                        [TagID] integer NOT NULL CONSTRAINT [FK_Tags_0] REFERENCES [Tags]([ID]) ON DELETE CASCADE, 
                        [TagGUID] text NOT NULL, 
                        [Attribute] integer NOT NULL, 
                        [Value] text NOT NULL);
                        ");
                    return true;
                }
            }
            #endregion
        }

        private class WorkspaceUpdateToVer5_AddGuidToItems : WorkspaceUpdate
        {
            public override int Version => 5;

            protected override IEnumerable<IDatabaseUpdate> GetMainDatabaseUpdates() => new[]
            {
                new UpdateToVer5_AddGuidToItems()
            };

            #region Nested classes

            private class UpdateToVer5_AddGuidToItems : DatabaseUpdateBase
            {
                /// <summary>
                /// The version the database gets updated to.
                /// </summary>
                public override int Version => 5;

                /// <summary>
                /// Existing items keep a null Guid here. The post update action fills them in later
                /// in the background.
                /// </summary>
                protected override bool OnUpdateDatabase(string databaseFullPath)
                {
                    SQLiteUtil.ExecuteNonQuery(databaseFullPath, "ALTER TABLE Items ADD COLUMN Guid text");
                    return true;
                }
            }
            #endregion
        }

        private class WorkspaceUpdateToVer6_AddGuidToPreviews : WorkspaceUpdate
        {
            public override int Version => 6;

            protected override IEnumerable<IDatabaseUpdate> GetMainDatabaseUpdates() => new[]
            {
                new UpdateToVer6_AddGuidToPreviews()
            };

            #region Nested classes

            private class UpdateToVer6_AddGuidToPreviews : DatabaseUpdateBase
            {
                /// <summary>
                /// The version the database gets updated to.
                /// </summary>
                public override int Version => 6;

                /// <summary>
                /// Existing previews keep a null Guid here. The post update action fills them in
                /// later in the background.
                /// </summary>
                protected override bool OnUpdateDatabase(string databaseFullPath)
                {
                    SQLiteUtil.ExecuteNonQuery(databaseFullPath, "ALTER TABLE Previews ADD COLUMN Guid text");
                    return true;
                }
            }
            #endregion
        }

        private class UpdateEmtpyItemGuidsPostUpdateAction : PostUpdateAction
        {
            protected override void OnRun(ServerlessTeamworkWorkspace workspace)
            {
                UpdateItemsWithoutGuids(workspace);
                UpdatePreviewsWithoutGuids(workspace);
            }

            private static void UpdateItemsWithoutGuids(ServerlessTeamworkWorkspace workspace)
            {
                // We could et all items without a Guid and use Table.Rows.Edit but since this is a 
                // very expensive call, we will execute the update clause directly
                var itemsWithoutGuids = SQLiteUtil.GetObjectsFromTable(workspace.MainDatabasePath.FullPath, "Items", "WHERE Guid IS NULL");

                if (itemsWithoutGuids.Any())
                {
                    foreach (var item in itemsWithoutGuids)
                    {
                        SQLiteUtil.ExecuteNonQuery(
                            workspace.MainDatabasePath.FullPath,
                            $"UPDATE Items SET Guid = '{GuidGenerator.NewStringGuid()}' WHERE ID = {item.ID} AND Guid IS NULL;");
                    }
                }
            }

            private void UpdatePreviewsWithoutGuids(ServerlessTeamworkWorkspace workspace)
            {
                // We could et all items without a Guid and use Table.Rows.Edit but since this is a 
                // very expensive call, we will execute the update clause directly
                var previewsWithoutGuids = SQLiteUtil.GetObjectsFromTable(workspace.MainDatabasePath.FullPath, "Previews", "WHERE Guid IS NULL");

                // When no previews lack a guid, no statement is executed.
                if (previewsWithoutGuids.Any())
                {
                    foreach (var preview in previewsWithoutGuids)
                    {
                        SQLiteUtil.ExecuteNonQuery(
                            workspace.MainDatabasePath.FullPath,
                            $"UPDATE Previews SET Guid = '{GuidGenerator.NewStringGuid()}' WHERE ID = {preview.ID} AND Guid IS NULL;");
                    }
                }
            }
        }
        #endregion
    }
}
