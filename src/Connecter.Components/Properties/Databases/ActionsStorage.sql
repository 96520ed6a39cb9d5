-- Source of ActionsStorage.dcdb (the ActionsStorage resource): the table FinishedActionsStorage
-- writes and reads (its DbName and field names); ID is what GetMaxID/DeleteObjectsWithIdLessThan order by.
-- Rebuild: sqlite3 ActionsStorage.dcdb < ActionsStorage.sql
CREATE TABLE [Actions] (
      [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
      [Guid] text NOT NULL,
      [WorkspaceID] text NOT NULL,
      [Action] text NOT NULL,
      [Date] text NOT NULL);
