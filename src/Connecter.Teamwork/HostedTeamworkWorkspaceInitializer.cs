using System;
using System.Linq;
using Newtonsoft.Json;
using Npgsql;
using Connecter.Teamwork.HostedWorkspace;
using System.Threading.Tasks;
using sybelio.Diagnostics;

namespace Connecter.Teamwork
{
    /// <summary>
    /// Helper class for initializing or checking compatibility of workspace
    /// </summary>
    internal static class HostedTeamworkWorkspaceInitializer
    {
        /// <summary>
        /// Checks cometability of the workspace with the web application. If worspace
        /// is outdated this method will try to update it.
        /// </summary>
        /// <param name="workspace">Workspace.</param>
        public static async Task CheckWorkspaceCompatibilityAndPerformUpdatesAsync(HostedTeamworkWorkspace workspace)
        {
            var version = WorkspaceVersionReader.GetWorkspaceVersion(workspace, "Version");

            var currentVersion = GetCurrentWorkspaceVersion();

            // Only a newer major version is rejected. With a current version of 2.3, a workspace
            // at 2.5 passes unchanged, while 3.0 throws.
            if (version < currentVersion)
            {
                await WorkspaceUpdates.UpdateWorkspaceAsync(workspace, version).ConfigureAwait(false);
            }
            else if (version.Major > currentVersion.Major)
            {
                throw new WorkspaceCompatabilityException("This workspace is newer version and is not supported");
            }
        }

        public static async Task<InitializeWorkspaceResult> InitializeWorkspaceAsync(HostedTeamworkWorkspaceUser user, HostedTeamworkWorkspace workspace)
        {
            var messages = await ConnecterAppApi.GetWorkspaceMessagesAsync(user, workspace.ID).ConfigureAwait(false);

            string messageId = null;
            bool shouldInitialize = false;
            // Only the first InitializeWorkspace message is handled and deleted. Any later ones
            // stay queued.
            foreach (var msg in messages)
            {
                if (msg.type == "InitializeWorkspace")
                {
                    messageId = msg.id;
                    shouldInitialize = true;
                    break;
                }
            }

            if (shouldInitialize)
            {
                var databaseCreated = false;
                   // If workspace doesn't exist (newly created workspace), then try to add new workspace database, if it exists,
                // then new tables for the workspace will be created, otherwise database will be created.
                try
                {
                    await CreateWorkspaceInExistingDatabaseAsync(workspace).ConfigureAwait(false);
                }
                catch (PostgresException e)
                {
                    // SQLSTATE 42P07 (duplicate table) means the tables already exist, so
                    // initialization is treated as done and only logged. SQLSTATE 3D000 (invalid
                    // catalog name) means the workspace database itself is missing.
                    if (e.SqlState == "42P07")
                    {
                        Log.Warn(e, "Dupliate tables exeption was thrown wile trying to initialize workspace in existing databse");
                    }
                    else if (e.SqlState == "3D000")
                    {
                        // Only a flag is set here, so that the database is created after the catch
                        // block rather than inside it.
                        databaseCreated = true;
                    }
                    else
                    {
                        throw;
                    }
                }

                // Database wasn't created, because it didn't exist, so it has to be created sa an existing database.
                if (databaseCreated)
                {
                    await CreateDatbaseAndWorkspaceAsync(workspace).ConfigureAwait(false);
                }

                try
                {
                    // A failed delete is only logged. The message then remains, so the next call
                    // initializes again, and that relies on the duplicate-table tolerance above.
                    await ConnecterAppApi.DeleteWorkspaceMessageAsync(user, workspace.ID, messageId).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error while trying to delete InitializeWorkspace message");
                }
            }

            // The result is true when no initialization message was found, meaning nothing was
            // done.
            return new InitializeWorkspaceResult(!shouldInitialize);
        }

        /// <summary>
        /// Gets the latest workspace version from the available workspace updates.
        /// </summary>
        /// <returns>The workspace version.</returns>
        private static Version GetCurrentWorkspaceVersion()
        {
            // Max throws InvalidOperationException if no updates are registered. The result is
            // both the upgrade target and the version stamped on new workspaces.
            return WorkspaceUpdates.GetWorkspaceUpdates().Max(u => u.Version);
        }

        /// <summary>
        /// Creates new database for single workspace based on the name of the workspace and creates all necesary
        /// schemas in it.
        /// </summary>
        /// <param name="workspace">New workspace of which database should be created.</param>
        private static async Task CreateDatbaseAndWorkspaceAsync(HostedTeamworkWorkspace workspace)
        {
            var creds = workspace.LoginCredentials;
            var dbName = workspace.DatabaseName;
            try
            {
                // No database name is passed here, because the target database does not exist yet
                // to connect to.
                using (var connection = PostgresDbService.CreateDbConnection(creds, null))
                {
                    await connection.OpenAsync().ConfigureAwait(false);

                    using (var command = connection.CreateCommand())
                    {
                        // CREATE DATABASE cannot take a bound parameter for the name. The name is
                        // therefore checked and inserted as a quoted identifier, so PostgreSQL
                        // keeps its case.
                        command.CommandText = string.Format("CREATE DATABASE \"{0}\" WITH ENCODING = 'UTF8' CONNECTION LIMIT = -1;", ValidateDatabaseName(dbName));
                        await command.ExecuteNonQueryAsync().ConfigureAwait(false);
                    }
                }
            }
            catch(PostgresException e)
            {
                if (e.SqlState == "42P07")
                {
                    Log.Warn(e, "Dupliate tables exeption was thrown wile trying to create a database for the workspace");
                }
                else throw;
            }
            
            // After database is created, create schema and tables inside it.
            try
            {
                await CreateWorkspaceInExistingDatabaseAsync(workspace).ConfigureAwait(false);
            }
            catch (PostgresException e)
            {
                if (e.SqlState == "42P07")
                {
                    Log.Warn(e, "Dupliate tables exeption was thrown wile trying to initialize workspace in existing databse");
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Creates schema inside postgre databse, inserts its metadata and insert inide it necessary tables. 
        /// If metadata exist it won't be overridden.
        /// </summary>
        /// <param name="workspace">Workspace.</param>
        private static async Task CreateWorkspaceInExistingDatabaseAsync(HostedTeamworkWorkspace workspace)
        {
            var dbName = workspace.DatabaseName;
            var creds = workspace.LoginCredentials;
            using (var conn = PostgresDbService.CreateDbConnection(creds, dbName))
            {
                await conn.OpenAsync().ConfigureAwait(false);

                using (var command = conn.CreateCommand())
                {
                    // The SQL template receives the database name through its {0} placeholder, so
                    // the same name check applies here.
                    command.CommandText = string.Format(Core.Properties.Resources.CreateNewTeamworkWorkspaceSqlTemplate, ValidateDatabaseName(dbName));
                    await command.ExecuteNonQueryAsync().ConfigureAwait(false);
                }

                // Existing metadata is never overwritten, so re-running initialization keeps the
                // stored version and GUID. A new workspace gets the latest version, because its
                // tables were just built from the current template.
                if (!PostgresDbService.ExistsWorkspaceMetadata(conn, "Version"))
                {
                    PostgresDbService.InsertWorkspaceMetadata(conn, "Version", GetCurrentWorkspaceVersion().ToString());
                }

                if (!PostgresDbService.ExistsWorkspaceMetadata(conn, "GUID"))
                {
                    PostgresDbService.InsertWorkspaceMetadata(conn, "GUID", workspace.Guid.ToString());
                }
            }
        }

        /// <summary>
        /// Makes sure the database name can be used as a plain SQL identifier.
        /// </summary>
        /// <param name="name">Database name.</param>
        /// <returns>The unchanged database name.</returns>
        private static string ValidateDatabaseName(string name)
        {
            // Null and empty names are rejected. char.IsLetterOrDigit also accepts non-ASCII
            // letters, and a leading digit is not refused.
            if (string.IsNullOrEmpty(name) || !name.All(ch => char.IsLetterOrDigit(ch) || ch == '_' || ch == '$'))
            {
                throw new ArgumentException("Invalid database name.", "name");
            }
            return name;
        }
    }
}
