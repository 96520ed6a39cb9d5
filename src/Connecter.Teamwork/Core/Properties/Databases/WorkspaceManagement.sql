-- Source of WorkspaceManagement.dcdb (the WorkspaceManagementDatabase resource): the tables
-- WorkspaceMetadataDatabaseContext maps, at the version WorkspaceManagementDatabaseUpdates reaches.
-- Rebuild: sqlite3 WorkspaceManagement.dcdb < WorkspaceManagement.sql
CREATE TABLE [TeamworkWorkspaceSettings] (
      [ID] integer NOT NULL PRIMARY KEY AUTOINCREMENT,
      [Key] text NOT NULL,
      [Value] text);
CREATE TABLE [ActiveConnections] (
      [ID] integer NOT NULL PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,
      [ApplicationGUID] text NOT NULL, 
      [UserName] text NOT NULL,
      [Expires] Timestamp NOT NULL);
CREATE TABLE [SharedSectionedSettings] (
      [ID] integer NOT NULL PRIMARY KEY AUTOINCREMENT,
      [SectionID] text NOT NULL, 
      [SettingKey] integer NOT NULL,
      [Value] TEXT);
PRAGMA user_version = 4;
