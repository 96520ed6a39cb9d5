-- Source of Local.dcdb (the LocalDatabase resource): the tables LocalDatabaseContext maps (this
-- user's own attributes and dynamic subsets), at the version WorkspaceUpdates.GetLocalDatabaseUpdates
-- reaches (5), so a freshly extracted file gets no update.
-- Rebuild: sqlite3 Local.dcdb < Local.sql
CREATE TABLE [ItemAttributes] (
      [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
      [FullPathEnc] text NOT NULL,
      [DirectoryFullPathEnc] text NOT NULL,
      [Attribute] integer NOT NULL,
      [Value] text);
CREATE TABLE [RepositoryAttributes] (
      [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
      [FullPathEnc] text NOT NULL,
      [ParentFullPathEnc] text,
      [Attribute] integer NOT NULL,
      [Value] text);
CREATE TABLE [TagAttributes] (
      [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
      [CategoryID] integer NOT NULL,
      [Attribute] integer NOT NULL,
      [Value] text,
      [CategoryGUID] text);
CREATE TABLE [DynamicSubsets] (
      [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
      [Guid] TEXT NOT NULL,
      [Data] TEXT NOT NULL);
PRAGMA user_version = 5;
