-- Source of WorkspaceEvents.dcdb (the WorkspaceEventsDatabase resource): the table
-- WorkspaceEventsDatabaseContext maps, at the version WorkspaceUpdates.GetWorkspaceEventsDatabaseUpdates
-- reaches (3).
-- Rebuild: sqlite3 WorkspaceEvents.dcdb < WorkspaceEvents.sql
CREATE TABLE [WorkspaceEvents] (
      [ID] INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
      [ApplicationGuid] TEXT NOT NULL,
      [Timestamp] DATETIME NOT NULL DEFAULT (strftime('%Y-%m-%d %H:%M:%f', 'now', 'utc')),
      [Event] BLOB NOT NULL,
      [TransactionGuid] GUID);
PRAGMA user_version = 3;
