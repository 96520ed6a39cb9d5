/*
 * Keeps workspace connections and key/value settings in a local database file, reached through an
 * Entity Framework context. Every public operation goes through ExecuteAction. It first makes sure
 * the file exists, writing it from embedded resource bytes on first use. It then opens a fresh
 * context, runs the query and disposes the context. The last-active connection is stored as a
 * setting whose value is a connection ID, so removing a connection also clears that setting when
 * the IDs match.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.Common;
using System.Data.Entity;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using Connecter.IO;
using Connecter.Teamwork.Core.Properties;
using Connecter.Teamwork.Serverless.DataAccess;


namespace Connecter.Teamwork.DataAccess
{
    /// <summary>
    /// Exported under both interfaces with a shared creation policy, so the container gives one
    /// instance, and with it one initialization flag, to consumers of either interface.
    /// </summary>
    [Export(typeof(ITeamworkSettingsDataProvider))]
    [Export(typeof(IWorkspaceConnectionsDataProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class TeamworkDataProvider : ITeamworkSettingsDataProvider, IWorkspaceConnectionsDataProvider
    {
        private static class SettingsKeys
        {
            public const string ApplicationGUID = "ApplicationGUID";
            public const string LastActiveWorkspaceConnectionID = "LastActiveWorkspaceConnectionID";
        }

        private const string TeamworkManagementDatabaseName = "TeamworkManagement.dcdb";

        /// <summary>
        /// Set only after the database file is found or fully written. A failed extraction leaves
        /// it false, so the next call tries again.
        /// </summary>
        private bool mIsTeamworkInitialized;
        private readonly sybelio.IO.IFileSystem mFileSystem;
        private readonly string mTeamworkManagementDatabaseFullPath;

        [ImportingConstructor]
        public TeamworkDataProvider(
            sybelio.IO.IFileSystem fileSystem,
            ISettingsManager settingsManager)
        {
            mFileSystem = fileSystem;
            // The path is resolved once here, and every context and the extraction step use this
            // same path.
            mTeamworkManagementDatabaseFullPath = settingsManager.LocalTeamworkDataDirectory.GetFilePath(TeamworkManagementDatabaseName).FullPath;
        }

        /// <summary>
        /// The first call that finds no value, or an empty one, generates a GUID string and stores
        /// it, so later calls return that same value.
        /// </summary>
        public string GetApplicationGUID()
        {
            var applicationGUID = GetSettingValue(SettingsKeys.ApplicationGUID);
            if (string.IsNullOrEmpty(applicationGUID))
            {
                applicationGUID = Connecter.GuidGenerator.NewStringGuid(false);
                SetSettingValue(SettingsKeys.ApplicationGUID, applicationGUID);
            }
            
            return applicationGUID;
        }

        public bool Exists(DirectoryPath workspacePath)
        {
            // Both sides are lowercased inside the query, so "C:\Work" and "c:\work" count as the
            // same workspace.
            return ExecuteAction(ctx => ctx.WorkspaceConnectionSet.Any(c => workspacePath.FullPath.ToLower() == c.SharedWorkspaceFullPath.ToLower()));
        }

        public void Add(TeamworkWorkspaceConnection workspaceConnection)
        {
            ExecuteAction(ctx =>
            {
                ctx.WorkspaceConnectionSet.Add(workspaceConnection);
                ctx.SaveChanges();
            });
        }

        public void Remove(TeamworkWorkspaceConnection workspaceConnection)
        {
            ExecuteAction(ctx =>
            {
                var hasChanges = false;
                // Lookup is by ID only. If no row has that ID, nothing is deleted, but the
                // last-active setting below is still checked.
                var c = ctx.WorkspaceConnectionSet.FirstOrDefault(x => x.ID == workspaceConnection.ID);
                if (c != null)
                {
                    ctx.WorkspaceConnectionSet.Remove(c);
                    hasChanges = true;
                }
                
                var s = ctx.WorkspaceSettingSet.FirstOrDefault(s1 => s1.Key == SettingsKeys.LastActiveWorkspaceConnectionID);
                if (s != null)
                {
                    var id = 0L;
                    // A value that does not parse as a number is left alone, even if it would
                    // otherwise match.
                    if (long.TryParse(s.Value, out id))
                    {
                        if (workspaceConnection.ID == id)
                        {
                            ctx.WorkspaceSettingSet.Remove(s);
                            hasChanges = true;
                        }
                    }
                }

                // Saves once, and only when a row was actually removed, so a call for an unknown
                // connection with no matching setting writes nothing.
                if (hasChanges)
                    ctx.SaveChanges();
            });
        }

        public bool Update(TeamworkWorkspaceConnection workspaceConnection)
        {
            return ExecuteAction(ctx =>
            {
                // Matches by ID and copies the owner flag and both paths onto the stored row. It
                // returns false without saving when no row has that ID.
                var c = ctx.WorkspaceConnectionSet.FirstOrDefault(s => s.ID == workspaceConnection.ID);
                if (c != null)
                {
                    c.IsWorkspaceOwner = workspaceConnection.IsWorkspaceOwner;
                    c.SharedWorkspaceFullPath = workspaceConnection.SharedWorkspaceFullPath;
                    c.LocalWorkspaceFullPath = workspaceConnection.LocalWorkspaceFullPath;
                    ctx.SaveChanges();
                    return true;
                }

                return false;
            }); 
        }

        public IEnumerable<TeamworkWorkspaceConnection> GetAll()
        {
            // ToArray loads the rows before ExecuteAction disposes the context, because a lazy
            // query would fail when enumerated after disposal.
            return ExecuteAction(ctx => ctx.WorkspaceConnectionSet.ToArray());
        }

        public bool TryGet(DirectoryPath workspacePath, out TeamworkWorkspaceConnection workspaceConnection)
        {
            // All rows are loaded first, and the DirectoryPath.Equals check then runs in memory,
            // since that call cannot be translated into a database query.
            workspaceConnection = ExecuteAction(ctx => ctx.WorkspaceConnectionSet.ToArray().FirstOrDefault(c => workspacePath.Equals(c.SharedWorkspaceFullPath)));
            return (workspaceConnection != null);
        }

        public void SetLastActiveConnection(TeamworkWorkspaceConnection workspaceConnection)
        {
            ExecuteAction(ctx =>
            {
                var lastActiveWorkspace = ctx.WorkspaceSettingSet.FirstOrDefault(x => x.Key == SettingsKeys.LastActiveWorkspaceConnectionID);
                if (lastActiveWorkspace == null)
                {
                    lastActiveWorkspace = ctx.WorkspaceSettingSet.Create();
                    lastActiveWorkspace.Key = SettingsKeys.LastActiveWorkspaceConnectionID;
                    ctx.WorkspaceSettingSet.Add(lastActiveWorkspace);
                }
                
                // The ID is stored as its decimal text, for example 42 becomes "42", which
                // TryGetLastActiveConnection parses back with long.TryParse.
                lastActiveWorkspace.Value = workspaceConnection.ID.ToString();
                ctx.SaveChanges();
            });
        }

        public void RemoveLastActiveConnection()
        {
            ExecuteAction(ctx =>
            {
                var lastActiveWorkspace = ctx.WorkspaceSettingSet.FirstOrDefault(x => x.Key == SettingsKeys.LastActiveWorkspaceConnectionID);
                if (lastActiveWorkspace != null)
                {
                    ctx.WorkspaceSettingSet.Remove(lastActiveWorkspace);
                    ctx.SaveChanges();
                }
            });
        }

        public bool TryGetLastActiveConnection(out TeamworkWorkspaceConnection workspaceConnection)
        {
            workspaceConnection = ExecuteAction(ctx =>
            {
                long lastActiveConnectionID = 0L;
                // A setting stored under the key "LastActiveWorkspace" is first renamed to the
                // current key and saved, so the lookup below finds it.
                var lastActiveWorkspace = ctx.WorkspaceSettingSet.FirstOrDefault(x => x.Key == "LastActiveWorkspace");
                if (lastActiveWorkspace != null)
                {
                    lastActiveWorkspace.Key = SettingsKeys.LastActiveWorkspaceConnectionID;
                    ctx.SaveChanges();
                }

                lastActiveWorkspace = ctx.WorkspaceSettingSet.FirstOrDefault(x => x.Key == SettingsKeys.LastActiveWorkspaceConnectionID);
                if (lastActiveWorkspace == null)
                    return null;

                // A numeric value such as "42" returns the connection with ID 42, or null if none
                // exists, and the setting itself is kept.
                if (long.TryParse(lastActiveWorkspace.Value, out lastActiveConnectionID))
                {
                    return ctx.WorkspaceConnectionSet.FirstOrDefault(c => c.ID == lastActiveConnectionID);
                }

                // A non-numeric value is treated as a shared workspace path and matched
                // case-insensitively in memory against every connection.
                var lastActiveWorkspaceFullPath = lastActiveWorkspace.Value;
                var workspaceConnections = ctx.WorkspaceConnectionSet.ToArray().FirstOrDefault(c => string.Equals(c.SharedWorkspaceFullPath, lastActiveWorkspaceFullPath, StringComparison.OrdinalIgnoreCase));
                if (workspaceConnections == null)
                {
                    // No connection has that path, so the setting is deleted. When one matches,
                    // the value is rewritten to that connection's ID, so the next call takes the
                    // numeric branch.
                    ctx.WorkspaceSettingSet.Remove(lastActiveWorkspace);
                }
                else
                {
                    lastActiveWorkspace.Value = workspaceConnections.ID.ToString();
                }
                
                ctx.SaveChanges();
                return workspaceConnections;
            });

            return (workspaceConnection != null);
        }

        private bool TryGetSettingValue(string key, out string value)
        {
            value = GetSettingValue(key);
            // Null means no setting row has this key.
            return (value != null);
        }

        private void AddOrUpdateSettingValue(string key, string value)
        {
            SetSettingValue(key, value);
        }

        private string GetSettingValue(string key)
        {
            return ExecuteAction(ctx =>
            {
                // Returns null when no row has the key. A string.Equals call inside the query
                // becomes a plain equality comparison in the database.
                var setting = ctx.WorkspaceSettingSet.FirstOrDefault(s => string.Equals(s.Key, key));
                if (setting != null)
                    return setting.Value;

                return null;
            });
        }

        private void SetSettingValue(string key, string value)
        {
            ExecuteAction(ctx =>
            {
                // Creates the row when the key is missing and overwrites the value otherwise, so
                // each call leaves one row for the key, holding the given value.
                var setting = ctx.WorkspaceSettingSet.FirstOrDefault(s => string.Equals(s.Key, key));
                if (setting == null)
                {
                    setting = ctx.WorkspaceSettingSet.Create();
                    setting.Key = key;
                    ctx.WorkspaceSettingSet.Add(setting);
                }
                setting.Value = value;
                ctx.SaveChanges();
            });
        }

        private void ExecuteAction(Action<TeamworkManagementDatabaseContext> action)
        {
            // Adapts a void action to the generic overload. The returned true is discarded.
            ExecuteAction<bool>(ctx =>
            {
                action(ctx);
                return true;
            });
        }

        private TResult ExecuteAction<TResult>(Func<TeamworkManagementDatabaseContext, TResult> action)
        {
            // Runs outside the try block, so extraction failures surface as DatabaseException
            // rather than being wrapped below.
            InitializeTeamworkManagement();
            try
            {
                // Each call gets its own context, disposed before returning. Entities handed back
                // are therefore detached from any context.
                using (var ctx = new TeamworkManagementDatabaseContext(mTeamworkManagementDatabaseFullPath))
                    return action(ctx);
            }
            catch (Exception ex)
            {
                // Any exception from opening the context or from the action itself is rethrown as
                // this type, carrying the database path and the original error.
                throw new global::Connecter.Workspace.Core.DatabaseNotFoundException(string.Format("Error while trying to communicate with {0}", mTeamworkManagementDatabaseFullPath), ex);
            }
        }

        private void InitializeTeamworkManagement()
        {
            if (mIsTeamworkInitialized)
                return;

            var teamworkManagementDBPath = mTeamworkManagementDatabaseFullPath;

            try
            {
                // An existing file is kept as is and is never overwritten with the embedded copy.
                if (!mFileSystem.FileExists(teamworkManagementDBPath))
                {
                    var dir = System.IO.Path.GetDirectoryName(teamworkManagementDBPath);
                    if (!mFileSystem.DirectoryExists(dir))
                        mFileSystem.CreateDirectory(dir);

                    var teamworkManagementDatabase = Resources.TeamworkManagementDatabase;
                    // CreateNew throws if the file appears between the existence check and this
                    // call. That error is reported as an extraction failure.
                    using (
                        var writeStream = mFileSystem.OpenFileStream(teamworkManagementDBPath,
                            System.IO.FileMode.CreateNew))
                        writeStream.Write(teamworkManagementDatabase, 0, teamworkManagementDatabase.Length);
                }
                mIsTeamworkInitialized = true;
            }
            catch (Exception ex)
            {
                // Wraps directory creation, resource reading and file writing errors together with
                // the path that was being written.
                throw new DatabaseException(string.Format("Error while trying to extract {0}", teamworkManagementDBPath), ex);
            }
        }
    }
}
