/*
 * Keeps the hosted teamwork client's persisted settings: the startup data used to sign in again, a
 * map from workspace guids to local folders, the service host URLs and the entropy used to decrypt
 * stored passwords. Initialize must run first. It points the settings provider at its file,
 * creates the StartupDataSetting wrapper that every startup-data method uses, stamps and upgrades
 * the file version, and sets the hosts. TryLoadStartupDataAsync reads the startup data, fills in a
 * missing user guid from the account service, and decrypts passwords with the lazily created
 * entropy. It then builds the user and an optional workspace, and any decryption failure wipes the
 * stored data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Connecter.IO;

namespace Connecter.Teamwork.HostedWorkspace
{
    internal class HostedTeamworkSettings
    {
        #region Constants

        private const string DefaultConnecterAppHost = "https://teamwork.hosted-service.example";
        private const string DefaultWebCatalogsAppHost = "https://webcatalogs.hosted-service.example";

        public readonly int ActiveConnectionExpirationPeriodInMinutes = 20;

        #endregion

        #region Fields

        /// <summary>
        /// Null until Initialize runs, so HasStartupData, SetStartupData, CleanStartupData and the
        /// startup-data readers all depend on Initialize being called first.
        /// </summary>
        private StartupDataSetting mStartupDataSetting;
        private readonly DirectoryPath mLocalHostedTeamworkWorkspacesRootDirectoryPath;
        private readonly ICommonSettingsProvider mSettingsProvider;
        private readonly IWorkspaceSettingsProviderFactory mSettingsProviderFactory;
        /// <summary>
        /// Cached by PasswordEntropy after the first read, so the settings value is read, or
        /// created and saved, at most once per instance.
        /// </summary>
        private byte[] mPasswordEntropy;

        #endregion

        #region Properties

        /// <summary>
        /// Every encrypted password in the startup data is decrypted with these bytes. If the
        /// stored entropy value is replaced, earlier passwords no longer decrypt and
        /// TryLoadStartupDataAsync clears the data.
        /// </summary>
        public byte[] PasswordEntropy
        {
            get
            {
                if (mPasswordEntropy == null) {
                    mPasswordEntropy = GetEntropy();
                }
                return mPasswordEntropy;
            }
        }

        public string ConnecterAppHost { get; private set; }

        public string WebCatalogsAppHost { get; private set; }

        #endregion

        #region Constructor

        public HostedTeamworkSettings(ICommonSettingsProvider settingsProvider, IWorkspaceSettingsProviderFactory settingsProviderFactory, DirectoryPath localHostedTeamworkWorkspacesRootDirectoryPath)
        {
            mSettingsProvider = settingsProvider;
            mSettingsProviderFactory = settingsProviderFactory;
            mLocalHostedTeamworkWorkspacesRootDirectoryPath = localHostedTeamworkWorkspacesRootDirectoryPath;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The order matters. The provider must be bound to its file before the wrapper and the
        /// version steps use it, and the version must be stamped before the updates run.
        /// </summary>
        public void Initialize(DirectoryPath settingsFileDirectoryPath)
        {
            mSettingsProvider.Initialize(settingsFileDirectoryPath, "hosted_teamwork_settings.xml");
            mStartupDataSetting = new StartupDataSetting(mSettingsProvider);

            InitializeSettingsFile();
            ApplySettingsFileUpdatesIfNecessary();

            // The hosts are set to the defaults here on each Initialize, after the file steps.
            ConnecterAppHost = DefaultConnecterAppHost;
            WebCatalogsAppHost = DefaultWebCatalogsAppHost;
        }

        private void InitializeSettingsFile()
        {
            // A missing version key yields the fallback 0. The file is then marked as version 1,
            // so the updater sees a defined version instead of none.
            int settingsFileVersion = mSettingsProvider.TryGetIntValue(HostedTeamworkSettingKeys.SettingsFileVersion, 0);
            if (settingsFileVersion <= 0) {
                mSettingsProvider.SetIntValue(HostedTeamworkSettingKeys.SettingsFileVersion, 1);
            }
        }

        public bool HasStartupData()
        {
            return mStartupDataSetting.HasStartupData();
        }

        /// <summary>
        /// Returns the stored startup data, or null if none. When the stored user guid is empty and
        /// an authentication method can be built, the guid is fetched from the account service and
        /// the data is written back, so later reads skip the call.
        /// </summary>
        public async Task<StartupData> TryGetStartupDataAsync()
        {
            StartupData startupData = mStartupDataSetting.TryGetStartupData();
            if (startupData != null) {
                if (startupData.UserGuid.IsNullOrEmpty())
                {
                    try
                    {
                        UserAuthenticationMethod authenticationMethod;
                        if (startupData.TryCreateAuthenticationMethod(PasswordEntropy, out authenticationMethod))
                        {
                            var accountInfo = await ConnecterAppApi.GetAccountInfoAsync(startupData.UserEmail, authenticationMethod).ConfigureAwait(false);
                            startupData.UserGuid = accountInfo.Guid.ToGuid();
                            mStartupDataSetting.SetStartupData(startupData);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed lookup is only logged on a background task and swallowed, so
                        // the caller still gets the data with an empty guid.
                        Task.Run(() => sybelio.Diagnostics.Log.Error(ex, "Error whle trying to update the user guid"));
                    }
                }
            }


            return startupData;
        }

        /// <summary>
        /// Returns NotAvailable when there is no data or when a password cannot be decrypted with
        /// the current entropy. In the failure cases the stored data is cleared first, so the next
        /// call also returns NotAvailable without trying again.
        /// </summary>
        public async Task<LoadStartupDataResult> TryLoadStartupDataAsync()
        {
            var startupData = await TryGetStartupDataAsync().ConfigureAwait(false);
            if (startupData == null) {
                return LoadStartupDataResult.NotAvailable;
            }

            Security.Password databasePassword = null;
            // A database password is optional. If it is empty, databasePassword stays null and
            // loading goes on, but a non-empty value that fails to decrypt aborts the load.
            if (StringUtil.IsNotNullOrEmpty(startupData.DatabasePassword) && !HosteamTeamworkPasswordFactory.TryCreateFromEncryptedString(startupData.DatabasePassword, PasswordEntropy, out databasePassword)) {
                sybelio.Diagnostics.Log.Error("Cannot decrypt database password with this entropy");
                CleanStartupData();
                return LoadStartupDataResult.NotAvailable;
            }

            UserAuthenticationMethod userAuthenticationMethod;
            if (!startupData.TryCreateAuthenticationMethod(PasswordEntropy, out userAuthenticationMethod)) {
                sybelio.Diagnostics.Log.Error("Cannot create authentication method");
                CleanStartupData();
                return LoadStartupDataResult.NotAvailable;
            }

            HostedTeamworkWorkspace workspace = null;
            // Without a server, no workspace is built and the successful result carries a null
            // Workspace.
            if (StringUtil.IsNotNullOrEmpty(startupData.Server)) {
                TeamworkServerLoginCredentials loginCredentials = new TeamworkServerLoginCredentials(startupData.Server, startupData.Port, startupData.DatabaseUser, databasePassword, startupData.UseSSL);
                var workspaceSettingsProvider = mSettingsProviderFactory.CreateProvider();
                // The database name falls back to the workspace name when the stored one is null
                // or empty.
                workspace = new HostedTeamworkWorkspace(loginCredentials, workspaceSettingsProvider, startupData.WorkspaceID, startupData.WorkspaceGuid, (string.IsNullOrEmpty(startupData.DatabaseName) ? startupData.WorkspaceName : startupData.DatabaseName), startupData.WorkspaceName, startupData.LocalWorkspaceFullPath.ToDirectoryPath());
            }

            var user = new HostedTeamworkWorkspaceUser(startupData.UserID, startupData.UserGuid, startupData.UserEmail, startupData.UserName, userAuthenticationMethod);

            // Missing custom permissions become an empty sequence, so callers never receive null
            // there.
            return LoadStartupDataResult.Successful(user, workspace, startupData.UserPermissions, (startupData.CustomPermissions ?? Enumerable.Empty<CustomPermissionsInfo>()), startupData.MaxAccounts);
        }

        public void SetStartupData(StartupData startupData)
        {
            mStartupDataSetting.SetStartupData(startupData);
        }

        public void CleanStartupData()
        {
            mStartupDataSetting.CleanStartupData();
        }

        /// <summary>
        /// Updates the in-memory value and persists it under its own key.
        /// </summary>
        public void SetConnecterAppHost(string value)
        {
            ConnecterAppHost = value;
            mSettingsProvider.SetStringValue(HostedTeamworkSettingKeys.ConnecterAppHostUrl, value);
        }

        public void SetWebCatalogsAppHost(string value)
        {
            WebCatalogsAppHost = value;
            mSettingsProvider.SetStringValue(HostedTeamworkSettingKeys.WebCatalogsAppHostUrl, value);
        }

        /// <summary>
        /// Adds an entry only when none exists for the workspace guid, matched case-insensitively.
        /// An existing entry keeps its old path and nothing is written.
        /// </summary>
        public void SaveLocalWorkspaceFullPath(HostedTeamworkWorkspace workspace)
        {
            var localWorkspaces = mSettingsProvider.TryGetListSettingValueJSON<LocalWorkspaceInfo>(HostedTeamworkSettingKeys.LocalWorkspacesKey);
            var workspaceInfo = localWorkspaces.FirstOrDefault(i => StringMatcher.ExactMatchNoCase(i.WorkspaceGuid, workspace.Guid.ToString()));
            if (workspaceInfo == null) {
                workspaceInfo = new LocalWorkspaceInfo() {
                    WorkspaceGuid = workspace.Guid.ToString(),
                    LocalWorkspaceFullPath = workspace.LocalWorkspacePath.FullPath
                };
                localWorkspaces.Add(workspaceInfo);
                mSettingsProvider.SetSettingValueJSON(HostedTeamworkSettingKeys.LocalWorkspacesKey, localWorkspaces);
            }
        }

        /// <summary>
        /// A newly generated path is not stored here. Two calls for an unsaved guid give two
        /// different folders, until SaveLocalWorkspaceFullPath records one.
        /// </summary>
        public DirectoryPath GetOrGenerateLocalWorkspaceFullPath(Guid workspaceGuid)
        {
            var localWorkspaces = mSettingsProvider.TryGetListSettingValueJSON<LocalWorkspaceInfo>(HostedTeamworkSettingKeys.LocalWorkspacesKey);
            LocalWorkspaceInfo workspaceInfo = localWorkspaces.FirstOrDefault(i => StringMatcher.ExactMatchNoCase(i.WorkspaceGuid, workspaceGuid.ToString()));
            if (workspaceInfo != null) {
                return workspaceInfo.LocalWorkspaceFullPath.ToDirectoryPath();
            }

            return GenerateNewLocalWorkspaceFullPath();
        }

        /// <summary>
        /// Removes the first matching entry and rewrites the list. An unknown guid leaves the
        /// settings untouched.
        /// </summary>
        public void RemoveLocalWorkspaceFullPath(Guid workspaceGuid)
        {
            var localWorkspaces = mSettingsProvider.TryGetListSettingValueJSON<LocalWorkspaceInfo>(HostedTeamworkSettingKeys.LocalWorkspacesKey);
            var workspaceInfo = localWorkspaces.FirstOrDefault(i => StringMatcher.ExactMatchNoCase(i.WorkspaceGuid, workspaceGuid.ToString()));
            if (workspaceInfo != null) {
                localWorkspaces.Remove(workspaceInfo);
                mSettingsProvider.SetSettingValueJSON(HostedTeamworkSettingKeys.LocalWorkspacesKey, localWorkspaces);
            }
        }

        /// <summary>
        /// Changes the copy returned by TryGetStartupDataAsync and writes it back to the
        /// settings.
        /// </summary>
        public async Task<bool> TryUpdateAuthenticationForUserAsync(HostedTeamworkWorkspaceUser user)
        {
            // Going through TryGetStartupDataAsync means this call can also trigger the user guid
            // lookup. It returns false without writing when no startup data is stored.
            var startupData = await TryGetStartupDataAsync().ConfigureAwait(false);
            if (startupData != null) {
                startupData.UpdateAuthenticationForUser(user);
                mStartupDataSetting.SetStartupData(startupData);
                return true;
            }
            return false;
        }

        private string TryGetConneterAppUrl()
        {
            return mSettingsProvider.TryGetStringValue(HostedTeamworkSettingKeys.ConnecterAppHostUrl);
        }

        private string TryGetWebCatalogsAppHostUrl()
        {
            return mSettingsProvider.TryGetStringValue(HostedTeamworkSettingKeys.WebCatalogsAppHostUrl);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// On first use, a new guid string is stored as base64 of its ASCII bytes. The returned
        /// entropy is that same text re-encoded as UTF-16, so an N-character stored string gives 2N
        /// entropy bytes.
        /// </summary>
        private byte[] GetEntropy()
        {
            string encodedEntropy = mSettingsProvider.TryGetStringValue(HostedTeamworkSettingKeys.EntropyKey);
            if (string.IsNullOrEmpty(encodedEntropy)) {
                byte[] plainBytes = System.Text.Encoding.ASCII.GetBytes(GuidGenerator.NewStringGuid(false));
                encodedEntropy = Convert.ToBase64String(plainBytes);
                mSettingsProvider.SetStringValue(HostedTeamworkSettingKeys.EntropyKey, encodedEntropy);
            }
            return System.Text.Encoding.Unicode.GetBytes(System.Text.Encoding.ASCII.GetString(Convert.FromBase64String(encodedEntropy)));
        }

        /// <summary>
        /// Each call names a new child folder of the workspaces root with a fresh guid string.
        /// </summary>
        private DirectoryPath GenerateNewLocalWorkspaceFullPath()
        {
            return mLocalHostedTeamworkWorkspacesRootDirectoryPath.GetChildDirectoryPath(GuidGenerator.NewStringGuid(false));
        }

        private void ApplySettingsFileUpdatesIfNecessary()
        {
            // Passes the provider, the ordered update list and the key where the file version is
            // kept.
            SettingsUpdater.Apply(mSettingsProvider, HostedTeamworkSettingsUpdates.GetUpdates(), HostedTeamworkSettingKeys.SettingsFileVersion);
        }

        #endregion

        #region Private classes

        /// <summary>
        /// One JSON-serialized entry in the local workspaces list. The guid is kept as a string and
        /// compared without regard to case.
        /// </summary>
        private class LocalWorkspaceInfo
        {
            public string WorkspaceGuid { get; set; }
            public string LocalWorkspaceFullPath { get; set; }
        }

        #endregion
    }
}
