-- Source of cache_thumbnails.dcdb (the cache_thumbnails_db resource, also the team workspaces'
-- LocalCacheThumbnails): the table CachePreviewsDataProvider reads and writes, at version 2.
-- Rebuild: sqlite3 cache_thumbnails.dcdb < cache_thumbnails.sql
CREATE TABLE [PreviewThumbnails] (
      [ID] integer PRIMARY KEY AUTOINCREMENT NOT NULL,
      [Data] blob);
PRAGMA user_version = 2;
