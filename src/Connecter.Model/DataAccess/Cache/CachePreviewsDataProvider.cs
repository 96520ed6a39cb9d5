/*
 * Stores, deletes and loads preview thumbnail images as binary blobs in a separate SQLite database
 * whose path is fixed at construction. Each public method opens its own short-lived connection
 * from the shared connection string, so the only state shared between calls is that string and the
 * task factory. A write either updates the row named by the preview's Thumbnail_ID or inserts a
 * new row and writes the new rowid back onto the preview. Loads run through the task factory and
 * return null on a SQLite error, a missing row or cancellation noticed before the query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;
using sybelio.Diagnostics;
using Connecter.IO;
using Connecter.Model.BusinessObjects.Cache;
using Connecter.DataAccess.Cache;
using Connecter.DataAccess.Cache.Serialization;

namespace Connecter.DataAccess.Cache
{
	internal class CachePreviewsDataProvider
	{
		#region Fields

		/// <summary>
		/// Every asynchronous thumbnail load is queued through this one factory, so loads run on
		/// the scheduler built in the constructor rather than the default one.
		/// </summary>
		private readonly TaskFactory mLoadThumbnailsTaskFactory;
		private readonly string mCachePreviewThumbnailsDBConnectionString;

		#endregion

		#region Initialization

		public CachePreviewsDataProvider(FilePath cacheThumbnailsDatabasePath)
		{
			mCachePreviewThumbnailsDBConnectionString = string.Format("Data Source={0}", cacheThumbnailsDatabasePath);
			mLoadThumbnailsTaskFactory = new TaskFactory(new IOCompletionPortTaskScheduler(2, 4));	
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns true only when the UPDATE or INSERT changed at least one row; a SQLiteException
		/// is logged and yields false, while other exceptions propagate. Example: a preview with
		/// Thumbnail_ID null or 0 takes the INSERT path and then carries the new rowid, say 17, so
		/// a later call looks up 17 and updates it if found.
		/// </summary>
		public bool AddOrUpdateCachePreviewThumbnailToDB(CachePreview preview, byte[] data)
		{
			using (var connection = CreatePreviewThumbnailConnection())
			{
				try
				{
					connection.Open();

					int numRowsAffected = 0;

					if (ExistsPreviewThumbnailFor(connection, preview))
					{
						string sql = "UPDATE PreviewThumbnails SET Data=@DataParam WHERE ID=@IDParam";

						using (var command = new SQLiteCommand(sql, connection))
						{
							var dataParam = new SQLiteParameter("@DataParam", DbType.Binary) { Value = data };
							var idParam = new SQLiteParameter("@IDParam", DbType.Int64) { Value = preview.Thumbnail_ID };
							command.Parameters.Add(dataParam);
							command.Parameters.Add(idParam);
							numRowsAffected = command.ExecuteNonQuery();
						}
					}
					else
					{
						string sql = "INSERT INTO PreviewThumbnails (Data) VALUES (@Data)";

						using (var command = new SQLiteCommand(sql, connection))
						{
							var dataParam = new SQLiteParameter("@Data", DbType.Binary) { Value = data };
							command.Parameters.Add(dataParam);
							numRowsAffected = command.ExecuteNonQuery();
						}

						if (numRowsAffected > 0)
						{
							// last_insert_rowid() reports the last insert made on this same
							// connection, so it must run here, right after the INSERT and before
							// the connection is disposed.
							using (var command = new SQLiteCommand("SELECT last_insert_rowid()", connection))
							{
								var lastInsertID = command.ExecuteScalar();
								preview.Thumbnail_ID = Convert.ToInt32(lastInsertID);
							}
						}
					}

					//Everything done. We can return;
					if (numRowsAffected > 0)
						return true;
				}
				catch (SQLiteException ex)
				{
					Log.Error(ex, "exception while trying to add cache preview thumbnail for " + preview.Item.FullPathEnc);
					//Will return false below
				}
			}

			return false;
		}

		public void DeleteCacheItemPreviewsThumbnails(CacheItem item, CacheDatabaseContext context)
		{
			// The IDs are read from the Previews table through the caller's context, so this must
			// run before those Previews rows are removed; null IDs are dropped, and an empty list
			// returns before any connection is opened.
			List<long?> previewsThumbnailsIDS = context.ExecuteSqlQuery<long?>("SELECT Thumbnail_ID FROM Previews WHERE Item_ID = " + item.ID).Where(id => id.HasValue).ToList();

			if (previewsThumbnailsIDS.Count <= 0)
				return;

			using (var connection = CreatePreviewThumbnailConnection())
			{
				try
				{
					connection.Open();

					// Deletes run one at a time with no transaction, so a SQLite error partway
					// through leaves the earlier deletions in place.
					foreach (var id in previewsThumbnailsIDS)
					{
						string sql = "DELETE FROM PreviewThumbnails WHERE ID = @IDParam";

						using (var command = new SQLiteCommand(sql, connection))
						{
							var idParam = new SQLiteParameter("@IDParam", DbType.Int64) { Value = id.Value };
							command.Parameters.Add(idParam);
							command.ExecuteNonQuery();
						}
					}					
				}
				catch (SQLiteException ex)
				{
					Log.Error(ex, "exception while trying to delete previews thumbnails for " + item.FullPathEnc);
				}
			}
		}	

		public Task<byte[]> GetCachePreviewThumbnailAsync(long thumbnailID, CancellationToken cancellation)
		{
			// Because the token is passed to StartNew, a token cancelled before the delegate
			// starts gives a cancelled task and the delegate never runs.
			var task = mLoadThumbnailsTaskFactory.StartNew(() =>
			{
				byte[] imageData = null;
			
				using (var connection = CreatePreviewThumbnailConnection())
				{
					try
					{
						connection.Open();

						// Cancellation is checked only once, after opening; once the query starts
						// it runs to completion.
						if (cancellation.IsCancellationRequested)
							return imageData;

						string sql = "SELECT Data FROM PreviewThumbnails WHERE ID = @IDParam";

						using (var command = new SQLiteCommand(sql, connection))
						{
							var idParam = new SQLiteParameter("@IDParam", DbType.Int64) { Value = thumbnailID };
							command.Parameters.Add(idParam);

							using (var reader = command.ExecuteReader(CommandBehavior.SingleResult))
							{
								if (reader.Read())
								{
									// The as-cast gives null when Data is not a byte array, so a
									// non-binary value and a missing row both give null.
									imageData = reader["Data"] as byte[];
								}			
							}
						}
					}
					catch (SQLiteException ex)
					{
						Log.Error(ex, "exception while trying to get cache preview thumbnail for thumbid- " + thumbnailID);
						//Will return null below;
					}
				}

				return imageData;
			}, cancellation);

			return task;
		}

		public Task<byte[]> GetCacheImagePreviewThumbnailAsync(CachePreview preview, CancellationToken cancellation)
		{
			// A null Thumbnail_ID becomes 0 through Convert.ToInt32 and is then queried like any
			// other ID.
			return GetCachePreviewThumbnailAsync(Convert.ToInt32(preview.Thumbnail_ID), cancellation);
		}
	
		#endregion

		#region Private Methods

		private bool ExistsPreviewThumbnailFor(SQLiteConnection con, CachePreview preview)
		{
			// Null and 0 both count as having no stored thumbnail, so no query is made.
			if (preview.Thumbnail_ID == null || preview.Thumbnail_ID == 0)
				return false;

			string sql = "SELECT ID FROM PreviewThumbnails WHERE ID=@IDParam";

			using (var command = new SQLiteCommand(sql, con))
			{
				var idParam = new SQLiteParameter("@IDParam", DbType.Int64) { Value = preview.Thumbnail_ID.Value };
				command.Parameters.Add(idParam);
				var obj = command.ExecuteScalar();
				// ExecuteScalar returns null when no row matches, which is how absence is
				// detected.
				return obj != null;
			}
		}

		private SQLiteConnection CreatePreviewThumbnailConnection()
		{
			return new SQLiteConnection(mCachePreviewThumbnailsDBConnectionString, true);
		}

		#endregion
	}
}
