-- Source of Main.dcdb (the MainDatabase resource): the tables MainDatabaseContext maps, as the
-- workspace updates up to version 6 (TeamworkWorkspaceUpdater) leave them. The workspace version
-- itself is kept in the workspace management database.
-- Rebuild: sqlite3 Main.dcdb < Main.sql
CREATE TABLE [Repositories] (
      [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
      [FullPath] text,
      [FullPathEnc] text NOT NULL,
      [IsNetworkPath] bit NOT NULL DEFAULT 0);
CREATE TABLE [Tags] (
      [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
      [Name] text NOT NULL,
      [Parent_ID] integer CONSTRAINT [FK_Tags_Parent] REFERENCES [Tags]([ID]),
      [Guid] text);
CREATE TABLE [TagAttributes](
      [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
      [TagID] integer NOT NULL CONSTRAINT [FK_Tags_0] REFERENCES [Tags]([ID]) ON DELETE CASCADE,
      [TagGUID] text NOT NULL,
      [Attribute] integer NOT NULL,
      [Value] text NOT NULL);
CREATE TABLE [Items] (
      [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
      [FullPath] text,
      [FullPathEnc] text NOT NULL,
      [Description] text,
      [Guid] text);
CREATE TABLE [Previews] (
      [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
      [LocalFileNameEnc] text,
      [OriginalFileName] text,
      [OriginalFullPathEnc] text,
      [Index] integer NOT NULL,
      [Width] integer NOT NULL,
      [Height] integer NOT NULL,
      [Item_ID] integer NOT NULL CONSTRAINT [FK_Previews_Items] REFERENCES [Items]([ID]) ON DELETE CASCADE,
      [Guid] text);
CREATE TABLE [Items_Tags] (
      [Tag_ID] integer NOT NULL CONSTRAINT [FK_Items_Tags_Tags] REFERENCES [Tags]([ID]) ON DELETE CASCADE,
      [Item_ID] integer NOT NULL CONSTRAINT [FK_Items_Tags_Items] REFERENCES [Items]([ID]) ON DELETE CASCADE,
      PRIMARY KEY ([Tag_ID], [Item_ID]));
