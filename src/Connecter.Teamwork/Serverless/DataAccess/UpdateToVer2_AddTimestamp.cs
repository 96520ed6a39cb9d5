/*
 * Rebuilds the SQLite WorkspaceEvents table with a new Timestamp column: rows are copied into a
 * new table, the old table is dropped and the new one is renamed over it, all inside one
 * transaction.
 */
namespace Connecter.Teamwork.Serverless.DataAccess
{
	using System;
	using sybelio.ComponentModel;
	using sybelio.Diagnostics;
	using Connecter.DataAccess;

	/// <summary>
	/// Updates to the coprrect database schema the workspace events database
	/// </summary>
	internal sealed class UpdateToVer2_AddTimestamp : DatabaseUpdateBase
	{
		public override int Version => 2;

		protected override bool OnUpdateDatabase(string databaseFullPath)
		{
		    // The copy omits ID and Timestamp, so each existing event gets a fresh autoincrement
		    // ID and the migration time as its Timestamp.
		    var query =
		        $@"
				BEGIN TRANSACTION;
				
				CREATE TABLE [WorkspaceEvents_tmp] (
					[ID] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, 
					[ApplicationGuid] TEXT NOT NULL, 
					[Timestamp] DATETIME NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f', 'now', 'utc')), 
					[Event] BLOB NOT NULL);
				
				INSERT INTO WorkspaceEvents_tmp (ApplicationGuid, Event) SELECT ApplicationGuid, Event FROM WorkspaceEvents;

				DROP TABLE WorkspaceEvents;

				ALTER TABLE WorkspaceEvents_tmp RENAME TO WorkspaceEvents;

				COMMIT";

		    var updated = SQLiteUtil.ExecuteNonQuery(databaseFullPath, query);
		    return updated > -1;
		}
	}
}
