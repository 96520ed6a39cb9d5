-- The tables of MetadataFilters.db (the metadata filters' cache, embedded as Properties.Resources.MetadataFilters),
-- one per value MetadataRegistry keeps, keyed by the file path's hash.
CREATE TABLE NumberOfFaces (ID INTEGER PRIMARY KEY, FilePathHash INTEGER NOT NULL, Value INTEGER NOT NULL);
CREATE TABLE Resolution (ID INTEGER PRIMARY KEY, FilePathHash INTEGER NOT NULL, Width INTEGER NOT NULL, Height INTEGER NOT NULL);
CREATE TABLE VideoDuration (ID INTEGER PRIMARY KEY, FilePathHash INTEGER NOT NULL, Value INTEGER NOT NULL);
CREATE TABLE AspectRatio (ID INTEGER PRIMARY KEY, FilePathHash INTEGER NOT NULL, Value REAL NOT NULL);
CREATE TABLE DateModified (ID INTEGER PRIMARY KEY, FilePathHash INTEGER NOT NULL, Value DATETIME NOT NULL);
