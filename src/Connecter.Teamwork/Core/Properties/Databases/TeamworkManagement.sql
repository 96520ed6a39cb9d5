-- Source of TeamworkManagement.dcdb (the TeamworkManagementDatabase resource): the tables
-- TeamworkManagementDatabaseContext maps (this computer's settings and its connections to shared
-- workspaces; EF names them after the pluralized entity classes of Entities.cs). No updates exist
-- for this database.
-- Rebuild: sqlite3 TeamworkManagement.dcdb < TeamworkManagement.sql
CREATE TABLE [TeamworkWorkspaceSettings] (
      [ID] integer NOT NULL PRIMARY KEY AUTOINCREMENT,
      [Key] text NOT NULL,
      [Value] text);
CREATE TABLE [TeamworkWorkspaceConnections] (
      [ID] integer NOT NULL PRIMARY KEY AUTOINCREMENT,
      [IsWorkspaceOwner] bit NOT NULL DEFAULT 0,
      [SharedWorkspaceFullPath] text NOT NULL,
      [LocalWorkspaceFullPath] text);
