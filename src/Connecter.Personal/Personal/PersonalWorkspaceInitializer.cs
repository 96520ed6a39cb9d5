/*
 * Brings a personal workspace's files into a usable state: it creates the full-size previews
 * directory, then ensures the main database and four side databases in a fixed order. A missing
 * main database is extracted from an embedded copy. An existing one is checked against
 * CurrentWorkspaceVersion and upgraded in place through WorkspaceUpdates. Side databases are never
 * migrated: EnsureDatabase compares each file's stored version with a constant and replaces a
 * mismatched file with its embedded copy.
 */
using Connecter.Common;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model.Personal;
using Connecter.Personal.Core.Properties;
using sybelio.Diagnostics;
using sybelio.IO;
using System;
using System.IO;
using System.Linq;

namespace Connecter.Personal
{
    internal class PersonalWorkspaceInitializer
    {
        /// <summary>
        /// Existence checks, deletes and writes go through this abstraction, while version reads
        /// and SQL go to file paths directly through SQLiteUtil.
        /// </summary>
        private readonly IFileSystem mFileSystem;
        /// <summary>
        /// Version each side-database file must carry. EnsureDatabase replaces a file holding any
        /// other value, older or newer, so raising one of these discards that cache on the next
        /// initialization.
        /// </summary>
        private const int CURRENT_CACHEDB_VERSION = 3;
        private const int CURRENT_THUMBNAILS_DB_VERSION = 2;
        private const int CURRENT_MATERIAL_THUMBNAILS_DB_VERSION = 1;
		private const int CURRENT_REVIT_THUMBNAILS_DB_VERSION = 3;

		/// <summary>
		/// -1 means not yet computed.
		/// </summary>
		private long mCurrentWorkspaceVersion = -1;

		public long CurrentWorkspaceVersion
		{
			get
			{
				// Computed once, as the highest Version in WorkspaceUpdates' list: with steps 2
				// through 9 that gives 9. An empty list gives 1.
				if ( mCurrentWorkspaceVersion == -1 )
				{
					var updates = WorkspaceUpdates.GetMainDatabaseUpdates ( );

					if ( !updates.Any ( ) )
					{
						mCurrentWorkspaceVersion = 1;
					}
					else
					{
						mCurrentWorkspaceVersion = updates.Max ( u => u.Version );
					}
				}

				return mCurrentWorkspaceVersion;
			}
		}

        public PersonalWorkspaceInitializer(IFileSystem fileSystem)
        {
            this.mFileSystem = fileSystem;
        }

        public long GetWorkspaceVersion(DirectoryPath workspacePath)
        {
            // Reads the version stored in the file named default.dcdb under the given directory.
            return SQLiteUtil.GetDBUserVersion(workspacePath.GetFilePath("default.dcdb").FullPath);
        }

        public void InitializeResources(IPersonalWorkspace workspace)
        {
            this.mFileSystem.CreateDirectoryIfNotExists(workspace.FullSizePreviewsDirectoryPath);
            this.EnsureMainDatabase(workspace);
            this.EnsureCacheDatabase(workspace);
            // The thumbnails step's deletion callback writes to the cache database, so the cache
            // database has to be ensured first.
            this.EnsureCacheThumbnailsDatabase(workspace);
            this.EnsureCacheMaterialsThumbnailsDatabase(workspace);
			this.EnsureCacheRevitThumbnailsDatabase(workspace);
        }

		#region Main Database

		public void ExtractDatabase(FilePath databasePath)
		{
			byte[] defaultDBBytes = Resources.default_db;
			try
			{
				this.mFileSystem.CreateDirectoryIfNotExists(databasePath.DirectoryPath);
				// FileMode.CreateNew refuses an existing file. Only IOException is logged and
				// turned into UnrecoverableException; other exception types pass through.
				using (var fileStream = this.mFileSystem.OpenFileStream(databasePath.FullPath, FileMode.CreateNew))
				{
					fileStream.Write(defaultDBBytes, 0, defaultDBBytes.Length);
				}
			}
			catch (IOException ex)
			{
				Log.Error(ex, "error while trying to extract default database file");
				throw new UnrecoverableException("error occured while trying to extract default database");
			}
			
		}
		
		private void EnsureMainDatabase(IPersonalWorkspace workspace)
		{
			FilePath mainDatabasePath = workspace.MainDatabasePath;

			if (this.mFileSystem.FileExists(mainDatabasePath) == true)
			{
				Log.Debug("MainDatabase exist, will try to update it");

                long currentDatabaseVersion = SQLiteUtil.GetDBUserVersion(mainDatabasePath.FullPath);

                // Example: a file at version 10 against a supported 9 stops here, while 5, or an
                // equal 9, continues to the forced update.
                if (currentDatabaseVersion > this.CurrentWorkspaceVersion)
                {
                    throw new WorkspaceException(string.Format("Update of workspace {0} failed. It's version {1} is newer than the supported one {2}",
                        workspace.WorkspacePath, currentDatabaseVersion, CurrentWorkspaceVersion));
                }

                // Force update of main db
                WorkspaceUpdates.UpdateMainDatabase(workspace);
            }
			else
			{
				Log.Debug("MainDatabase does not exist, will try to extract it");
				// A freshly extracted database skips WorkspaceUpdates, so no post-update actions
				// are scheduled for it.
				this.ExtractDatabase(mainDatabasePath);
			}
		}

		#endregion

		#region Cache Database

		private void EnsureCacheDatabase(IPersonalWorkspace workspace)
		{
            this.EnsureDatabase(workspace.CacheDatabasePath, CURRENT_CACHEDB_VERSION, Resources.cache_db, null);
		}

		#endregion

		#region Cache Thumbnails Database

		private void EnsureCacheThumbnailsDatabase(IPersonalWorkspace workspace)
		{
            // Runs only when an outdated thumbnails file was actually deleted, and does nothing if
            // the cache database file is absent.
            this.EnsureDatabase(workspace.CacheThumbnailsDatabasePath, CURRENT_THUMBNAILS_DB_VERSION, Resources.cache_thumbnails_db, () =>
            {
                // Update Previews table Thumbnail_ID fields since thumbnails are all gone
                if (this.mFileSystem.FileExists(workspace.CacheDatabasePath))
                {
                    SQLiteUtil.ExecuteNonQuery(workspace.CacheDatabasePath.FullPath, "UPDATE Previews SET Thumbnail_ID = 0");
                }
            });
		}

		#endregion

		#region Cache Material Thumbnails Database

		private void EnsureCacheMaterialsThumbnailsDatabase(IPersonalWorkspace workspace)
		{
            this.EnsureDatabase(workspace.CacheMaterialThumbnailsDatabasePath, CURRENT_MATERIAL_THUMBNAILS_DB_VERSION, Resources.material_thumbnails_cache, null);
		}

        #endregion

        #region Cache Revit Thumbnails Database

        private void EnsureCacheRevitThumbnailsDatabase(IPersonalWorkspace workspace)
        {
            this.EnsureDatabase(workspace.CacheRevitThumbnailsDatabasePath, CURRENT_REVIT_THUMBNAILS_DB_VERSION, Resources.revit_thumbnails_cache, null);
        }

        #endregion

        /// <summary>
        /// Keeps the file only if its stored version equals currentVersion exactly. Example: with
        /// currentVersion 2, a file at 1 or 3 is deleted, onDbDeleted runs if DeleteFile reported
        /// success, and dbFileBytes is written. If DeleteFile returns false, the old file stays and
        /// is used as is. Unlike ExtractDatabase, this does not create the parent directory.
        /// </summary>
        private void EnsureDatabase(FilePath databasePath, int currentVersion, byte[] dbFileBytes, Action onDbDeleted = null)
        {
            if (this.mFileSystem.FileExists(databasePath) == true)
            {
                // Check database version for performance
                var databaseVersion = SQLiteUtil.GetDBUserVersion(databasePath.FullPath);

                if (databaseVersion == currentVersion)
                {
                    return;
                }

                if (mFileSystem.DeleteFile(databasePath, false) && onDbDeleted != null)
                {
                    onDbDeleted();
                }
            }
            
            // Checked again instead of using an else branch, so a file that never existed and one
            // just deleted are both written.
            if (this.mFileSystem.FileExists(databasePath) == false)
            {
                try
                {
                    using (var fileStream = this.mFileSystem.OpenFileStream(databasePath.FullPath, FileMode.CreateNew))
                    {
                        fileStream.Write(dbFileBytes, 0, dbFileBytes.Length);
                    }
                }
                catch (IOException ex)
                {
                    Log.Error(ex, "error while trying to extract database file");
                    throw new UnrecoverableException("error occured while trying to extract database");
                }
            }
        }
    }
}
