-- Source of Attributes.dcdb (the AttributesDatabase resource): the tables SharedAttibutesDatabaseContext
-- maps (item and folder attributes shared by the workspace's users).
-- Rebuild: sqlite3 Attributes.dcdb < Attributes.sql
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
PRAGMA user_version = 1;
