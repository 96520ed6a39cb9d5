-- Source of cache.dcdb (the cache_db resource, also the team workspaces' LocalCache): the tables
-- CacheDatabaseContext maps, at the highest cache version a workspace asks for (3).
-- Rebuild: sqlite3 cache.dcdb < cache.sql
CREATE TABLE [Items] (
      [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
      [FullPathEnc] text NOT NULL,
      [LastWriteTime] datetime NOT NULL,
      [FileSize] integer NOT NULL,
      [Hash] text,
      [Hash2] text);
CREATE TABLE [Previews] (
      [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
      [Index] integer NOT NULL,
      [LocalFileNameEnc] text,
      [Width] integer NOT NULL,
      [Height] integer NOT NULL,
      [Thumbnail_ID] integer,
      [Item_ID] integer NOT NULL CONSTRAINT [FK_Previews_Items] REFERENCES [Items]([ID]) ON DELETE CASCADE);
CREATE TABLE [ItemAttributes] (
      [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
      [Attribute] integer NOT NULL,
      [Value] text,
      [Item_ID] integer NOT NULL CONSTRAINT [FK_ItemAttributes_Items] REFERENCES [Items]([ID]) ON DELETE CASCADE);
PRAGMA user_version = 3;
