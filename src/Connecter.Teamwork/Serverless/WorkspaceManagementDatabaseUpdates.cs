/*
 * Brings the workspace management database schema up to date by handing DatabaseUpdater an ordered
 * list of schema steps. Each step reports, through Version, the version it moves the database to,
 * and its OnUpdateDatabase runs one CREATE TABLE statement. The steps create the ActiveConnections
 * table and the SharedSectionedSettings table.
 */
using Connecter.DataAccess;
using Connecter.IO;
using System;
using System.Collections.Generic;

namespace Connecter.Teamwork.Serverless
{
    /// <summary>
    /// Handles workspaceManagement database updates.
    /// </summary>
    internal class WorkspaceManagementDatabaseUpdates
    {
        /// <summary>
        /// Updates the database.
        /// </summary>
        /// <param name="databaseFullPath">The database to apply the updates to.</param>
        public static void UpdateDatabase(string databaseFullPath)
        {
            DatabaseUpdater.ApplyUpdates(databaseFullPath, GetWorkspaceManagementDbUpdates(), false);
        }

        /// <summary>
        /// Listed in ascending Version order, 3 then 4; keep that order when appending further
        /// steps.
        /// </summary>
        private static IEnumerable<IDatabaseUpdate> GetWorkspaceManagementDbUpdates() => new IDatabaseUpdate[]
        {
            new UpdateToVer3_AddActiveConnectionsTable(),
            new UpdateToVer4_AddSharedSectionedSettingsTable()
        };

        private class UpdateToVer3_AddActiveConnectionsTable : DatabaseUpdateBase
        {
            public override int Version => 3;

            protected override bool OnUpdateDatabase(string databaseFullPath)
            {
                // Each row records an application GUID, a user name and an expiry timestamp; ON
                // CONFLICT ROLLBACK on the key makes a duplicate ID roll back the whole
                // transaction, not just fail the statement.
                SQLiteUtil.ExecuteNonQuery(databaseFullPath, @"CREATE TABLE [ActiveConnections] (
                      [ID] integer NOT NULL PRIMARY KEY ON CONFLICT ROLLBACK AUTOINCREMENT,
                      [ApplicationGUID] text NOT NULL, 
                      [UserName] text NOT NULL,
                      [Expires] Timestamp NOT NULL);");
                return true;
            }
        }

        /// <summary>
        /// Adds the SharedSectionedSettings table.
        /// </summary>
        private class UpdateToVer4_AddSharedSectionedSettingsTable : DatabaseUpdateBase
        {
            public override int Version => 4;

            protected override bool OnUpdateDatabase(string databaseFullPath)
            {
                // Value is the only nullable column, so a setting can exist without a value; no
                // uniqueness is declared on SectionID and SettingKey.
                SQLiteUtil.ExecuteNonQuery(databaseFullPath, @"CREATE TABLE [SharedSectionedSettings] (
                      [ID] integer NOT NULL PRIMARY KEY AUTOINCREMENT,
                      [SectionID] text NOT NULL, 
                      [SettingKey] integer NOT NULL,
                      [Value] TEXT);");
                return true;
            }
        }
    }
}
