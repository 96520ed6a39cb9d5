/*
 * Stores per-workspace metadata in a database file inside the workspace's management folder: a
 * password hash, a version, a GUID, a user limit and the list of active application connections.
 * Every read and write goes through ExecuteAction. It first makes sure the database file has been
 * created from an embedded resource or updated, then opens a fresh context for that single call
 * and disposes it afterwards. Initialized paths are cached in a concurrent dictionary. MEF creates
 * one shared instance for all exported interfaces, so that cache is shared by all of them. Reads
 * through TryGetWorkspaceSetting check that the database file exists first, so they never create
 * it.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.Teamwork.Serverless.DataAccess
{
    [Export(typeof(IWorkspaceMetadataProvider))]
    [Export(typeof(IActiveWorkspaceConnectionsDataProvider))]
    [Export(typeof(IServerlessTeamworkSharedSettingsProviderFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class TeamworkWorkspaceMetadataDataProvider : IWorkspaceMetadataProvider, IActiveWorkspaceConnectionsDataProvider, IServerlessTeamworkSharedSettingsProviderFactory, IWorkspaceMetadataDatabaseService
    {
        private readonly IFileSystem mFileSystem;
        /// <summary>
        /// Set of workspace paths whose database this instance has already created or updated; only
        /// the keys matter, and every value added is true.
        /// </summary>
        private readonly ConcurrentDictionary<DirectoryPath, bool> mInitializedWorkspaceManagemenetDBs;

        #region Public methods

        /// <summary>
        /// MEF builds the single shared instance through this constructor; the file system
        /// abstraction handles all existence checks and file creation.
        /// </summary>
        [ImportingConstructor]
        public TeamworkWorkspaceMetadataDataProvider(IFileSystem fileSystem)
        {
            mFileSystem = fileSystem;
            mInitializedWorkspaceManagemenetDBs = new ConcurrentDictionary<DirectoryPath, bool>();
        }

        public bool HasPassword(DirectoryPath workspacePath)
        {
            // Only checks whether a password row is present; unlike the version, GUID and limit
            // readers, it calls ExecuteAction directly and so creates the database if it is
            // missing.
            return ExecuteAction(workspacePath, ctx => ctx.WorkspaceSettings.Any(s => string.Equals(s.Key, TeamworkWorkspaceSettingsKeys.WorkspacePassword)));
        }

        public void SetPassword(DirectoryPath workspacePath, string workspacePassword)
        {
            if (workspacePassword.IsNullOrEmpty())
            {
                // If the workspace password is null, we assume that the user is trying to remove the
                // password from the workspace and so we remove the corresponding value from the settings
                RemoveSetting(workspacePath, TeamworkWorkspaceSettingsKeys.WorkspacePassword);
            }
            else
            {
                // Only the hash from EncodeWorkspacePassword is stored, so a password can later be
                // verified only by hashing it again in CheckPassword.
                SetSettingsValue(workspacePath, TeamworkWorkspaceSettingsKeys.WorkspacePassword, EncodeWorkspacePassword(workspacePassword));
            }
        }

        public bool CheckPassword(DirectoryPath workspacePath, string workspacePassword)
        {
            return ExecuteAction(workspacePath, ctx =>
                {
                    // A missing password row makes the check false whatever is passed; otherwise
                    // the supplied password is hashed the same way and compared with the stored
                    // Base64 text, ignoring case.
                    var setting = ctx.WorkspaceSettings.FirstOrDefault(s => string.Equals(s.Key, TeamworkWorkspaceSettingsKeys.WorkspacePassword));

                    // We compare the hash of the provided password with the hash we have in the settings
                    return setting != null && string.Equals(EncodeWorkspacePassword(workspacePassword), setting.Value, StringComparison.OrdinalIgnoreCase);
                }
            );
        }

        public bool TryGetVersion(DirectoryPath workspacePath, out long version)
        {
            TeamworkWorkspaceSetting setting = TryGetWorkspaceSetting(workspacePath, TeamworkWorkspaceSettingsKeys.WorkspaceVersion);

            if (setting != null)
            {
                // A stored value that is not a valid integer makes long.Parse throw here, outside
                // ExecuteAction, so that exception is not wrapped.
                version = long.Parse(setting.Value);
                return true;
            }

            // -1 is the out value whenever there is no version row or no database file.
            version = -1;
            return false;
        }

        public void SetVersion(DirectoryPath workspacePath, long version)
        {
            SetSettingsValue(workspacePath, TeamworkWorkspaceSettingsKeys.WorkspaceVersion, version.ToString());
        }

        public bool TryGetGuid(DirectoryPath workspacePath, out Guid workspaceGuid)
        {
            TeamworkWorkspaceSetting setting = TryGetWorkspaceSetting(workspacePath, TeamworkWorkspaceSettingsKeys.WorkspaceGuid);

            if (setting != null)
            {
                // A row whose value does not parse as a GUID is reported the same way as a missing
                // row: false with Guid.Empty.
                if (Guid.TryParse(setting.Value, out workspaceGuid))
                {
                    return true;
                }
            }

            workspaceGuid = Guid.Empty;
            return false;
        }

        public void SetGuid(DirectoryPath workspacePath, Guid workspaceGuid)
        {
            SetSettingsValue(workspacePath, TeamworkWorkspaceSettingsKeys.WorkspaceGuid, workspaceGuid.ToString());
        }

        public bool HasMaxUsersLimit(DirectoryPath workspacePath)
        {
            // usersLimitSetting can be null if 1) the workspace was created with an older version
            // of the plugin. In that case the max user count will be undefined, and thus limited to 0
            TeamworkWorkspaceSetting usersLimitSetting = TryGetWorkspaceSetting(workspacePath, TeamworkWorkspaceSettingsKeys.WorkspaceUsersLimit);
            // Only the presence of the row is tested and its value is not decoded, so a row
            // holding 0 or an undecodable value still counts as a limit here.
            return usersLimitSetting != null;
        }

        public MaxUsersLimitResult GetMaxUsersLimit(DirectoryPath workspacePath)
        {
            // usersLimitSetting can be null if 1) the workspace was created with an older version
            // of the plugin. In that case the max user count will be undefined, and thus limited to 0
            TeamworkWorkspaceSetting usersLimitSetting = TryGetWorkspaceSetting(workspacePath, TeamworkWorkspaceSettingsKeys.WorkspaceUsersLimit);

            // No row, or no database file at all, means no limit.
            if (usersLimitSetting == null)
            {
                return MaxUsersLimitResult.NotAvailable;
            }

            int maxUsersCount = 0;
            bool updateMaxUsersCount = false;
            // An undecodable stored value is replaced by 5 and flagged for rewriting; for example,
            // a corrupt value gives maxUsersCount 5, the row is rewritten with Encode(5) below,
            // and WithCount(5) is returned.
            if (!WorkspaceMaxUsersCountEncoder.TryDecode(usersLimitSetting.Value, out maxUsersCount))
            {
                updateMaxUsersCount = true;
                maxUsersCount = 5;
            }

            return ExecuteAction(workspacePath, ctx =>
            {
                // we fix the value a posteriori if needed
                if (updateMaxUsersCount)
                {
                    // The setting was loaded by a context that TryGetWorkspaceSetting has already
                    // disposed, so it must be attached to this new context before the change to
                    // Value can be tracked and saved.
                    ctx.WorkspaceSettings.Attach(usersLimitSetting);
                    usersLimitSetting.Value = WorkspaceMaxUsersCountEncoder.Encode(maxUsersCount);
                    ctx.SaveChanges();
                }

                // A decoded count of 0 is treated as no limit, the same result as a missing row.
                if (maxUsersCount == 0)
                {
                    return MaxUsersLimitResult.NotAvailable;
                }
                else
                {
                    return MaxUsersLimitResult.WithCount(maxUsersCount);
                }
            });
        }

        public void SetMaxUsersCount(DirectoryPath workspacePath)
        {
            // The limit written is always 5, encoded the same way GetMaxUsersLimit decodes it.
            var limitString = WorkspaceMaxUsersCountEncoder.Encode(5);
            SetSettingsValue(workspacePath, TeamworkWorkspaceSettingsKeys.WorkspaceUsersLimit, limitString);
        }

        public void RemoveMaxUsersLimit(DirectoryPath workspacePath)
        {
            RemoveSetting(workspacePath, TeamworkWorkspaceSettingsKeys.WorkspaceUsersLimit);
        }

        bool IActiveWorkspaceConnectionsDataProvider.HasAvailableUserSlots(DirectoryPath workspacePath, Guid applicationGuid)
        {
            // Without a usable limit, every application may connect.
            var result = GetMaxUsersLimit(workspacePath);
            if (result.LimitNotAvailable)
            {
                return true;
            }

            return ExecuteAction(workspacePath, ctx =>
            {
                // first we check if the application already has an active connection. If so, we know that it will not
                // consume an additional user
                ActiveConnection existingActiveConnection = ctx.ActiveConnections.FirstOrDefault(
                    c => c.ApplicationGUID == applicationGuid.ToString());
                // A row for this application counts as its slot even when its Expires time has
                // passed.
                if (existingActiveConnection != null)
                {
                    return true;
                }

                // if not, we count the current number of applications
                var activeConnections = ctx.ActiveConnections.ToArray();

                DateTime utcNow = DateTime.UtcNow;
                // Only unexpired connections of other applications are counted; with a limit of 5,
                // four live connections leave a slot (4 < 5) and five do not.
                int count = activeConnections.Where(c => c.ApplicationGUID != applicationGuid.ToString() && c.Expires > utcNow).Count();

                return count < result.MaxUsersCount;
            });
        }

        void IActiveWorkspaceConnectionsDataProvider.RegisterOrUpdateActiveConnection(DirectoryPath workspacePath, Guid applicationGuid, string userName, int activeConnectionExpirationPeriodInMinutes)
        {
            ExecuteAction(workspacePath, ctx =>
            {
                ActiveConnection existingActiveConnection = ctx.ActiveConnections.FirstOrDefault(
                    c => c.ApplicationGUID == applicationGuid.ToString());

                // Application has already a pending connection (application has crashed before having properly disconnected for example)
                if (existingActiveConnection != null)
                {
                    // Only the expiry is pushed forward; the stored user name is left as it was.
                    existingActiveConnection.Expires = DateTime.UtcNow.AddMinutes(activeConnectionExpirationPeriodInMinutes);
                }
                // create new active connection
                else
                {
                    // The expiry is stored in UTC so that HasAvailableUserSlots can compare it
                    // with DateTime.UtcNow.
                    var newActiveConnection = new ActiveConnection(userName, applicationGuid.ToString(), DateTime.UtcNow.AddMinutes(activeConnectionExpirationPeriodInMinutes));
                    ctx.ActiveConnections.Add(newActiveConnection);
                }

                ctx.SaveChanges();
            });
        }

        public void ExecuteAction(DirectoryPath workspacePath, Action<WorkspaceMetadataDatabaseContext> action)
        {
            // Adapts the void action to the generic overload; the true it returns is discarded.
            ExecuteAction(workspacePath, (WorkspaceMetadataDatabaseContext ctx) =>
                {
                    action.Invoke(ctx);
                    return true;
                }
            );
        }

        public TResult ExecuteAction<TResult>(DirectoryPath workspacePath, Func<WorkspaceMetadataDatabaseContext, TResult> action)
        {
            // Runs before the try, so its DatabaseException reaches callers unwrapped; failures
            // inside the context, including SaveChanges, are wrapped as
            // DatabaseCommunicationException.
            InitializeWorkspaceManagementDatabase(workspacePath);

            try
            {
                // A new context per call, disposed on return; entities that the action returns are
                // no longer tracked afterwards.
                using (var ctx = new WorkspaceMetadataDatabaseContext(GetWorkspaceManagemenentDatabaseFullPath(workspacePath)))
                {
                    return action.Invoke(ctx);
                }
            }
            catch (Exception e)
            {
                throw new DatabaseCommunicationException($"Error while trying to communicate with {GetWorkspaceManagemenentDatabaseFullPath(workspacePath)}", e);
            }
        }

        void IActiveWorkspaceConnectionsDataProvider.RemoveActiveConnection(DirectoryPath workspacePath, Guid applicationGuid)
        {
            ExecuteAction(workspacePath, ctx =>
            {
                var existingActiveConnection = ctx.ActiveConnections.FirstOrDefault(
                    c => c.ApplicationGUID == applicationGuid.ToString());

                // If the application has no row, nothing happens, and SaveChanges runs only when a
                // row was removed.
                if (existingActiveConnection != null)
                {
                    ctx.ActiveConnections.Remove(existingActiveConnection);
                    ctx.SaveChanges();
                }
            });
        }
        #endregion Public methods

        #region IServerlessTeamworkSharedSettingsProviderFactory impl

        ISettingsProvider IServerlessTeamworkSharedSettingsProviderFactory.CreateSettingsProvider(DirectoryPath workspaceDirectoryPath, string sectionID)
        {
            // The settings provider receives this instance, so its database access uses the same
            // initialization cache.
            return new SharedServerlessSettingsProvider(this, workspaceDirectoryPath, sectionID);
        }

        /// <returns>Null if the setting is not found</returns>
        private TeamworkWorkspaceSetting TryGetWorkspaceSetting(DirectoryPath workspacePath, string settingKey)
        {
            TeamworkWorkspaceSetting setting = null;
            // Both the directory and the database file must already exist; otherwise null is
            // returned without calling ExecuteAction, which would create the database.
            if (mFileSystem.DirectoryExists(workspacePath) && mFileSystem.FileExists(GetWorkspaceManagemenentDatabaseFullPath(workspacePath)))
            {
                setting = ExecuteAction(workspacePath, ctx => ctx.WorkspaceSettings.FirstOrDefault(s => s.Key == settingKey));
            }

            return setting;
        }

        private void SetSettingsValue(DirectoryPath workspacePath, string settingKey, string value)
        {
            ExecuteAction(workspacePath, ctx =>
            {
                var settings = ctx.WorkspaceSettings;
                // Works as an upsert: an existing row with the key is overwritten, otherwise a new
                // row is added, and one SaveChanges saves either case.
                var settingToSet = settings.FirstOrDefault(s => string.Equals(s.Key, settingKey));
                if (settingToSet == null)
                {
                    settingToSet = new TeamworkWorkspaceSetting { Key = settingKey };
                    settings.Add(settingToSet);
                }

                settingToSet.Value = value;
                ctx.SaveChanges();
            });
        }

        private void RemoveSetting(DirectoryPath workspacePath, string settingKey)
        {
            ExecuteAction(workspacePath, ctx =>
            {
                var settings = ctx.WorkspaceSettings;
                // A key that is not present leaves the database untouched.
                var settingToRemove = settings.FirstOrDefault(s => s.Key == settingKey);
                if (settingToRemove != null)
                {
                    settings.Remove(settingToRemove);
                    ctx.SaveChanges();
                }
            });
        }
        #endregion IServerlessTeamworkSharedSettingsProviderFactory impl

        #region Private methods

        private void InitializeWorkspaceManagementDatabase(DirectoryPath workspacePath)
        {
            // Skips creation and update for paths this instance has already handled.
            if (mInitializedWorkspaceManagemenetDBs.ContainsKey(workspacePath))
            {
                return;
            }

            string managementDatabasePath = GetWorkspaceManagemenentDatabaseFullPath(workspacePath);

            try
            {
                // A missing file is created from the embedded database resource, after creating
                // the management folder if needed; an existing file goes to UpdateDatabase
                // instead.
                if (!mFileSystem.FileExists(managementDatabasePath))
                {
                    String folderPath = System.IO.Path.GetDirectoryName(managementDatabasePath);
                    if (!mFileSystem.DirectoryExists(folderPath))
                    {
                        mFileSystem.CreateDirectory(folderPath);
                    }

                    Byte[] zippedContent = Connecter.Teamwork.Core.Properties.Resources.WorkspaceManagementDatabase;
                    // FileMode.CreateNew makes the open fail if the file already exists instead of
                    // overwriting it; that failure is wrapped in DatabaseException below.
                    using (var newFile = mFileSystem.OpenFileStream(managementDatabasePath, System.IO.FileMode.CreateNew))
                    {
                        newFile.Write(zippedContent, 0, zippedContent.Length);
                    }
                }
                else
                {
                    WorkspaceManagementDatabaseUpdates.UpdateDatabase(managementDatabasePath);
                }

                // The path is recorded only after creation or update succeeds, so a failed attempt
                // is tried again on the next call.
                mInitializedWorkspaceManagemenetDBs.TryAdd(workspacePath, true);
            }
            catch (Exception e)
            {
                throw new DatabaseException($"Error while trying to extract database {managementDatabasePath}", e);
            }
        }

        private string GetWorkspaceManagemenentDatabaseFullPath(DirectoryPath workspacePath)
        {
            // For example, a workspace at W resolves to
            // W/WorkspaceManagement/WorkspaceManagement.dcdb through
            // GetWorkspaceManagementFolderPath.
            return workspacePath.GetWorkspaceManagementFolderPath().GetFilePath("WorkspaceManagement.dcdb").FullPath;
        }

        private string EncodeWorkspacePassword(string password)
        {
            // Compute the MD5 hash of the given value. We don't want to store the password in clear text in the settings database
            string hash = null;
            using (MD5CryptoServiceProvider cryptoProvider = new MD5CryptoServiceProvider())
            {
                // The password's UTF-16 bytes (Encoding.Unicode) are hashed and returned as
                // Base64, so CheckPassword matches only by repeating these exact steps.
                byte[] hashBytes = cryptoProvider.ComputeHash(Encoding.Unicode.GetBytes(password));
                hash = Convert.ToBase64String(hashBytes);
            }
            return hash;
        }
        #endregion Private methods
    }
}
