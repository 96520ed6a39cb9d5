-- Source of material_thumbnails.dcdb (the material_thumbnails_cache resource, also the team
-- workspaces' LocalCacheMaterialThumbnails): the table MaterialPreviewsDatabaseContext maps, at version 1.
-- Rebuild: sqlite3 material_thumbnails.dcdb < material_thumbnails.sql
CREATE TABLE [PreviewThumbnails] (
      [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
      [MatFileFullPathEnc] text NOT NULL,
      [MaterialIndex] integer NOT NULL,
      [Data] blob);
PRAGMA user_version = 1;
