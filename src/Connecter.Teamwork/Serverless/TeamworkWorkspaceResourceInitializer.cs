using Connecter.Teamwork.Core.Properties;

namespace Connecter.Teamwork.Serverless
{
    using DataAccess;
    using IO;
    using sybelio.IO;

    /// <summary>
    /// Class TeamworkWorkspaceResourceInitializer.
    /// </summary>
    /// <seealso cref="WorkspaceResourceInitializer" />
    internal class TeamworkWorkspaceResourceInitializer : WorkspaceResourceInitializer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TeamworkWorkspaceResourceInitializer"/> class.
        /// </summary>
        /// <param name="filesystem">The file system.</param>
        public TeamworkWorkspaceResourceInitializer(sybelio.IO.IFileSystem filesystem)
            : base(filesystem)
        {
        }

        /// <summary>
        /// Initializes the resources.
        /// </summary>
        /// <param name="workspace">The workspace.</param>
        public void InitializeResources(IServerlessTeamworkWorkspace workspace)
        {
            // The previews directory is created before the databases so later steps can rely on it
            // existing.
            mFileSystem.CreateDirectoryIfNotExists(workspace.FullSizePreviewsDirectoryPath);

            // Shared Resource
            InitializeSharedResources(workspace);

            // Local resources
            InitializeLocalResources(workspace);
        }

        /// <summary>
        /// Checks the folder for existing shared resources.
        /// </summary>
        /// <param name="directoryPath">The directory path.</param>
        /// <returns><c>true</c> if found, <c>false</c> otherwise.</returns>
        public bool CheckFolderForExistingSharedResources(DirectoryPath directoryPath)
        {
            // The main database file alone marks a folder as already holding shared resources.
            var mainDBPath = directoryPath.GetFilePath("MainDatabase.dcdb");
            return mFileSystem.FileExists(mainDBPath);
        }

        /// <summary>
        /// Initializes the local resources.
        /// </summary>
        /// <param name="workspace">The workspace.</param>
        private void InitializeLocalResources(IServerlessTeamworkWorkspace workspace)
        {
            // Local Database
            InitializeLocalDatabase(workspace);
            // Initialize Cache Databases
            InitializeLocalCacheDatabases(workspace);
        }

        /// <summary>
        /// Initializes the local database.
        /// </summary>
        /// <param name="workspace">The workspace.</param>
        private void InitializeLocalDatabase(IServerlessTeamworkWorkspace workspace)
        {
            var databasePath = workspace.LocalDatabasePath.FullPath;
            if (!mFileSystem.FileExists(databasePath))
            {
                // A freshly extracted template is taken as current, so updates run only on an
                // existing file.
                ExtractResourceToFSIfNotExists(databasePath, () => Resources.LocalDatabase);
                return;
            }

            // Do the update
            Connecter.DataAccess.DatabaseUpdater.ApplyUpdates(databasePath, WorkspaceUpdates.GetLocalDatabaseUpdates(), false);
        }

        /// <summary>
        /// Initializes the shared resources.
        /// </summary>
        /// <param name="workspace">The workspace.</param>
        private void InitializeSharedResources(IServerlessTeamworkWorkspace workspace)
        {
            var databasePath = workspace.MainDatabasePath.FullPath;
            // The main database is only extracted, never updated, unlike the local and events
            // databases.
            if (!mFileSystem.FileExists(databasePath))
            {
                ExtractResourceToFSIfNotExists(databasePath, () => Resources.MainDatabase);
            }

            // Workspace Events DB
            InitializeWorkspaceEventsDatabase(workspace);

            // Attributes
            if (!mFileSystem.FileExists(workspace.SharedAttributesDatabasePath))
            {
                ExtractResourceToFSIfNotExists(workspace.SharedAttributesDatabasePath.FullPath,
                    () => Resources.AttributesDatabase);
            }
        }

        /// <summary>
        /// Initializes the workspace events database.
        /// </summary>
        /// <param name="workspace">The workspace.</param>
        private void InitializeWorkspaceEventsDatabase(IServerlessTeamworkWorkspace workspace)
        {
            var databasePath = workspace.WorkspaceEventsDatabasePath.FullPath;
            if (!mFileSystem.FileExists(databasePath))
            {
                // Same rule as the local database: extract a new file, or update an existing one,
                // never both.
                ExtractResourceToFSIfNotExists(databasePath, () => Resources.WorkspaceEventsDatabase);
                return;
            }
            // Do the update
            Connecter.DataAccess.DatabaseUpdater.ApplyUpdates(databasePath, WorkspaceUpdates.GetWorkspaceEventsDatabaseUpdates(), false);
        }
    }
}
