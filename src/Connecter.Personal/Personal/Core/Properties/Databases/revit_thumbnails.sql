-- Source of revit_thumbnails.dcdb (the revit_thumbnails_cache resource, also the team workspaces'
-- LocalRevitThumbnailsCache): the table RevitThumbnailsDatabaseContext maps, at version 3.
-- Rebuild: sqlite3 revit_thumbnails.dcdb < revit_thumbnails.sql
CREATE TABLE [FamilyTypePreviewThumbnails] (
      [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
      [ItemID] integer NOT NULL,
      [FamilyTypeName] text,
      [Data] blob);
PRAGMA user_version = 3;
