/*
 * Resolves where a serverless teamwork workspace keeps its databases and folders, and guards the
 * workspace folder with a file-system lock. The main, attributes, events and management databases
 * sit under WorkspacePath. The local database and cache databases sit under LocalWorkspacePath.
 * The constructor also initializes the settings provider from a settings.xml in the local folder.
 * Equality and hashing depend only on WorkspacePath.
 */
using System;
using System.IO;
using Connecter.IO;

namespace Connecter.Teamwork.Serverless
{
    internal class ServerlessTeamworkWorkspace : IServerlessTeamworkWorkspace
    {
        #region Internal properties

        /// <summary>
        /// These file names are joined onto different folders: the workspace root, the local
        /// folder, a "cache" subfolder of the local folder, or the workspace management folder.
        /// </summary>
        internal const string MainDatabaseName = "MainDatabase.dcdb";
        internal const string LocalDatabaseName = "LocalDatabase.dcdb";
        internal const string CacheDatabaseName = "LocalCache.dcdb";
        internal const string LocalCacheThumbnailsDatabaseName = "LocalCacheThumbnails.dcdb";
        internal const string LocalCacheMaterialThumbnailsDatabaseName = "LocalCacheMaterialThumbnails.dcdb";
        internal const string CacheRevitThumbnailsDatabaseName = "LocalCacheRevitThumbnails.dcdb";
        internal const string WorkspaceEventsDatabaseDatabaseName = "WorkspaceEvents.dcdb";
        internal const string AttributesDatabaseName = "Attributes.dcdb";
        internal const string WorkspaceManagementDatabaseName = "WorkspaceManagement.dcdb";

        #endregion

        #region Public properties

        public WorkspaceType WorkspaceType => WorkspaceType.Teamwork;

        public string Location => WorkspacePath.FullPath;

        public string DisplayName => Location;

        public DirectoryPath WorkspacePath { get; private set; }
        public DirectoryPath LocalWorkspacePath { get; private set; }

        public FilePath MainDatabasePath => WorkspacePath.GetFilePath( MainDatabaseName );
        public FilePath LocalDatabasePath => LocalWorkspacePath.GetFilePath( LocalDatabaseName );
        /// <summary>
        /// Cache paths go through Path.Combine with an extra "cache" segment, so they land one
        /// level below the local folder, as in &lt;local&gt;\cache\LocalCache.dcdb, unlike
        /// LocalDatabasePath.
        /// </summary>
        public FilePath CacheDatabasePath => Path.Combine(this.LocalWorkspacePath.FullPath, "cache", CacheDatabaseName).ToFilePath();
        public FilePath CacheThumbnailsDatabasePath => Path.Combine( this.LocalWorkspacePath.FullPath, "cache", LocalCacheThumbnailsDatabaseName ).ToFilePath();
        public FilePath CacheMaterialThumbnailsDatabasePath => Path.Combine( this.LocalWorkspacePath.FullPath, "cache", LocalCacheMaterialThumbnailsDatabaseName ).ToFilePath();
        public FilePath CacheRevitThumbnailsDatabasePath => Path.Combine( this.LocalWorkspacePath.FullPath, "cache", CacheRevitThumbnailsDatabaseName ).ToFilePath();
        public FilePath WorkspaceEventsDatabasePath => WorkspacePath.GetFilePath( WorkspaceEventsDatabaseDatabaseName );
        public FilePath SharedAttributesDatabasePath => WorkspacePath.GetFilePath( AttributesDatabaseName );
        /// <summary>
        /// The folder comes from WorkspaceManagementUtils, the same folder that
        /// WorkspaceManagementDirectoryPath returns, so the database sits inside the management
        /// folder rather than the workspace root.
        /// </summary>
        public FilePath WorkspaceManagementDatabasePath => WorkspaceManagementUtils.GetWorkspaceManagementFolderPath( WorkspacePath ).GetFilePath( WorkspaceManagementDatabaseName );
        public DirectoryPath UsersDirectoryPath => WorkspaceManagementUtils.GetUsersFolderPath( WorkspacePath );
        public DirectoryPath WorkspaceManagementDirectoryPath => WorkspaceManagementUtils.GetWorkspaceManagementFolderPath( WorkspacePath );
        public DirectoryPath BackupManagementDirectoryPath => WorkspaceManagementDirectoryPath.GetChildDirectoryPath( "BackupManagement" );

        public DirectoryPath FullSizePreviewsDirectoryPath => WorkspacePath.GetChildDirectoryPath( "previews" );

        public string ApplicationGUID { get; private set; }

        public IWorkspaceSettingsProvider SettingsProvider { get; private set; }

        public ISettingsProvider SharedSettingsProvider { get; private set; }

        /// <summary>
        /// Each read builds a new array holding the four databases kept under the workspace folder.
        /// The local database and every cache database are left out.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Connecter.IO.FilePath> SharedDatabasePaths
        {
            get
            {
                return new[]
                {
                    MainDatabasePath,
                    this.SharedAttributesDatabasePath,
                    this.WorkspaceEventsDatabasePath,
                    this.WorkspaceManagementDatabasePath
                };
            }
        }

        #endregion

        /// <summary>
        /// One locker per instance, keyed on the workspace folder and the resource name
        /// "workspace"; both lock methods go through it.
        /// </summary>
        private readonly FileSystemResourceLocker mWorkspaceLocker;

        public ServerlessTeamworkWorkspace( IWorkspaceSettingsProvider settingsProvider, ISettingsProvider sharedSettingsProvider,
            DirectoryPath workspacePath, DirectoryPath localWorkspacePath, string applicationGuid )
        {
            WorkspacePath = workspacePath;
            LocalWorkspacePath = localWorkspacePath;
            ApplicationGUID = applicationGuid;
            SettingsProvider = settingsProvider;
            SharedSettingsProvider = sharedSettingsProvider;
            mWorkspaceLocker = new FileSystemResourceLocker( workspacePath.FullPath, "workspace" );

            // This runs after LocalWorkspacePath is assigned, because the settings file path is
            // built from it; the provider is initialized before the constructor returns.
            SettingsProvider.Initialize( LocalWorkspacePath.GetFilePath( "settings.xml" ).FullPath );
        }

        public IDisposable AcquireReadLock()
        {
            return this.mWorkspaceLocker.AcquireReadLock();
        }

        public IDisposable AcquireWriteLock()
        {
            // The write lock hands the locker the text from GetInfo, which is this application's
            // GUID followed by a newline.
            return this.mWorkspaceLocker.AcquireWriteLock( this.GetInfo() );
        }

        /// <summary>
        /// A null argument gives false, and the same instance gives true. Any other IWorkspace type
        /// gives false even when it points at the same folder. Otherwise two instances match on
        /// WorkspacePath alone, whatever their local folders, GUIDs or settings providers.
        /// </summary>
        public bool Equals( IWorkspace workspace )
        {
            if (workspace == null)
            {
                return false;
            }

            if (ReferenceEquals( this, workspace ))
            {
                return true;
            }

            var candidate = workspace as ServerlessTeamworkWorkspace;
            if (candidate == null)
            {
                return false;
            }

            return WorkspacePath == candidate.WorkspacePath;
        }

        public override bool Equals( object obj )
        {
            return Equals( obj as IWorkspace );
        }

        /// <summary>
        /// Hashing uses only WorkspacePath, matching Equals, so equal workspaces hash alike in sets
        /// and dictionaries.
        /// </summary>
        public override int GetHashCode()
        {
            return WorkspacePath.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format( "Type: {0} WorkspacePath: {1}", WorkspaceType, WorkspacePath );
        }

        private string GetInfo()
        {
            return string.Format( "{0}{1}", ApplicationGUID, Environment.NewLine );
        }
    }
}
