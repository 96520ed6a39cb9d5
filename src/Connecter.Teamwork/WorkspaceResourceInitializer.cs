/*
 * Makes sure each local SQLite cache file of a workspace exists and is not older than a version
 * number built into this code. For each file, an existing copy whose stored user version is lower
 * is deleted. A missing file is then written from an embedded resource. The cache and thumbnails
 * databases are handled together: when only the thumbnails file was replaced, the thumbnail
 * references in the cache database are reset.
 */
using Connecter.Teamwork.Core.Properties;
using Connecter.DataAccess;
using sybelio.Diagnostics;
using sybelio.IO;
using System;
using System.IO;
using System.Windows;

namespace Connecter.Teamwork
{
	class WorkspaceResourceInitializer
	{
		protected readonly IFileSystem mFileSystem;

		public WorkspaceResourceInitializer(IFileSystem filesystem)
		{
			mFileSystem = filesystem;
		}
		/// <summary>
		/// The cache and thumbnails pair is handled first because its reset step needs both files
		/// in place.
		/// </summary>
		public void InitializeLocalCacheDatabases(IWorkspace workspace)
		{
			EnsureCacheAndThumbnailsDatabases(workspace);
			EnsureCacheMaterialsThumbnailsDatabase(workspace);
			EnsureCacheRevitThumbnailsDatabase(workspace);
		}

		/// <summary>
		/// Raising a version constant above a file's stored user version makes the next
		/// initialization delete and re-extract that file. For example, with the Revit value 3, a
		/// file at user version 2 is replaced and one at 3 is kept.
		/// </summary>
		const int CURRENT_CACHE_DB_VERSION = 1;
		const int CURREN_TLOCAL_CACHE_THUMBNAILS_DB_VERSION = 1;

		private void EnsureCacheAndThumbnailsDatabases(IWorkspace workspace)
		{
			//make sure the databases are there if not copy over and ensure we have matching dbs if either cache or thumbnails is newer
			var databaseFullPath = workspace.CacheDatabasePath.FullPath;
			var newerCacheVersion = RecreateSQLiteDatabaseIfNewerVersion(databaseFullPath, CURRENT_CACHE_DB_VERSION, () => ExtractResourceToFSIfNotExists(databaseFullPath, () => Resources.LocalCache));

			var thumbnailsDatabaseFullPath = workspace.CacheThumbnailsDatabasePath.FullPath;
			var newerThumbsVersion = RecreateSQLiteDatabaseIfNewerVersion(thumbnailsDatabaseFullPath, CURREN_TLOCAL_CACHE_THUMBNAILS_DB_VERSION, () => ExtractResourceToFSIfNotExists(thumbnailsDatabaseFullPath, () => Resources.LocalCacheThumbnails));

			// When the cache file was recreated too, it comes fresh from the resource and needs no
			// reset. Only a recreated thumbnails file beside a kept cache file sets every Previews
			// row's Thumbnail_ID to 0.
			if (!newerCacheVersion && newerThumbsVersion)
			{
				//reset thumbnails in cache database
				const string query = @"UPDATE Previews SET Thumbnail_ID = 0";
				SQLiteUtil.ExecuteNonQuery(databaseFullPath, query);
			}
		}

		const int CURRENT_LOCAL_CACHE_MATERIAL_THUMBNAILS_DB_VERSION = 1;

		private void EnsureCacheMaterialsThumbnailsDatabase(IWorkspace workspace)
		{
			var materialThumbnailsDatabaseFullPath = workspace.CacheMaterialThumbnailsDatabasePath.FullPath;
			RecreateSQLiteDatabaseIfNewerVersion(materialThumbnailsDatabaseFullPath, CURRENT_LOCAL_CACHE_MATERIAL_THUMBNAILS_DB_VERSION, () => ExtractResourceToFSIfNotExists(materialThumbnailsDatabaseFullPath, () => Resources.LocalCacheMaterialThumbnails));
		}

		const int CURRENT_REVIT_THUMBNAILS_DB_VERSION = 3;

		private void EnsureCacheRevitThumbnailsDatabase(IWorkspace workspace)
		{
			var dbFullPath = workspace.CacheRevitThumbnailsDatabasePath.FullPath;
			RecreateSQLiteDatabaseIfNewerVersion(dbFullPath, CURRENT_REVIT_THUMBNAILS_DB_VERSION, () => ExtractResourceToFSIfNotExists(dbFullPath, () => Resources.LocalRevitThumbnailsCache));
		}

		/// <summary>
		/// Writes only when the file is missing and creates its directory first. The resource bytes
		/// are fetched only at that point. CreateNew fails if the file appears in the meantime, and
		/// any failure is rethrown as a WorkspaceException naming the file.
		/// </summary>
		protected void ExtractResourceToFSIfNotExists(string fileFullPath, Func<byte[]> getResourceBytes)
		{
			try
			{
				if (!mFileSystem.FileExists(fileFullPath))
				{
					var dirFullPath = Path.GetDirectoryName(fileFullPath);
					if (!mFileSystem.DirectoryExists(dirFullPath))
					{
						mFileSystem.CreateDirectory(dirFullPath);
					}

					byte[] resoureBytes = getResourceBytes();
					using (var stream = mFileSystem.OpenFileStream(fileFullPath, FileMode.CreateNew))
					{
						stream.Write(resoureBytes, 0, resoureBytes.Length);
					}
				}
			}
			catch (Exception ex)
			{
				throw new WorkspaceException(string.Format("Extracting {0} failed!", Path.GetFileName(fileFullPath)), ex);
			}
		}

		/// <summary>
		/// Returns true only when an existing file was deleted for being older. A file that was
		/// simply missing is extracted, but the method returns false.
		/// </summary>
		protected bool RecreateSQLiteDatabaseIfNewerVersion(string databaseFullPath, int version, Action extractDatabase)
		{
			bool newerVersion = false;
			if (mFileSystem.FileExists(databaseFullPath))
			{
				var dbUserVersion = SQLiteUtil.GetDBUserVersion(databaseFullPath);
				if (version > dbUserVersion)
				{
					mFileSystem.DeleteFile(databaseFullPath, false);
					newerVersion = true;
				}
			}

			// This second check covers both a file missing from the start and one just deleted
			// above.
			if (!mFileSystem.FileExists(databaseFullPath))
			{
				extractDatabase();
			}

			return newerVersion;
		}
	}
}
