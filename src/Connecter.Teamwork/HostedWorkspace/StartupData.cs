/*
 * The record persisted for automatic sign-in. It holds server login details, workspace identity,
 * user identity and permissions, with passwords kept only as encrypted strings. The two Create
 * overloads build it from a user alone or from a user plus a workspace, and both copy the user's
 * credential by type. TryCreateAuthenticationMethod turns the stored credential back into an
 * authentication method using the caller's entropy. UpdateAuthenticationForUser swaps the stored
 * credential and keeps only one kind at a time.
 */
using System;
using System.Collections.Generic;

namespace Connecter.Teamwork.HostedWorkspace
{
    internal class StartupData
    {
        #region Public static methods

        /// <summary>
        /// Fills only the user ID, guid, email and credential. Server, workspace and permission
        /// fields stay at their defaults, so a later load builds no workspace because Server is
        /// null.
        /// </summary>
        public static StartupData Create(HostedTeamworkWorkspaceUser user)
        {
            var startupData = new StartupData()
            {
                UserID = user.ID,
                UserGuid = user.Guid,
                UserEmail = user.Email
            };
            // A null authentication method, or any type other than Password or Token, leaves both
            // credential fields null.
            if (user.AuthenticationMethod != null) {
                switch (user.AuthenticationMethod.Type) {
                    case UserAuthenticationMethodType.Password: {
                        startupData.UserPassword = user.AuthenticationMethod.Password.EncryptedValue;
                        break;
                    }
                    case UserAuthenticationMethodType.Token: {
                        startupData.TokenAuthenticationData = user.AuthenticationMethod.TokenData;
                        break;
                    }
                }
            }
            return startupData;
        }

        public static StartupData Create(HostedTeamworkWorkspaceUser user, HostedTeamworkWorkspace workspace, Permissions permissions, IEnumerable<CustomPermissionsInfo> customPermissions, int maxAccounts)
        {
            TeamworkServerLoginCredentials serverLoginCredentials = workspace.LoginCredentials;
            // The constructor takes databaseName and maxAccounts after the permission arguments,
            // so workspace.DatabaseName must stay in that slot. The database password is stored as
            // its encrypted value.
            var startupData = new StartupData(serverLoginCredentials.Server, serverLoginCredentials.Port, serverLoginCredentials.DatabaseUser, serverLoginCredentials.Password.EncryptedValue, workspace.ID, workspace.Guid.ToString(), workspace.WorkspaceName, user.ID, user.Guid, user.Email, user.Name, serverLoginCredentials.UseSSL, workspace.LocalWorkspacePath.FullPath, permissions, customPermissions, workspace.DatabaseName, maxAccounts);

            if (user.AuthenticationMethod != null) {
                switch (user.AuthenticationMethod.Type) {
                    case UserAuthenticationMethodType.Password: {
                        startupData.UserPassword = user.AuthenticationMethod.Password.EncryptedValue;
                        break;
                    }
                    case UserAuthenticationMethodType.Token: {
                        startupData.TokenAuthenticationData = user.AuthenticationMethod.TokenData;
                        break;
                    }
                }
            }

            return startupData;
        }

        #endregion

        #region Properties

        public string Server { get; set; }

        public int Port { get; set; }

        public string DatabaseUser { get; set; }

        /// <summary>
        /// Encrypted string. An empty value means no database password is needed when loading.
        /// </summary>
        public string DatabasePassword { get; set; }

        public string DatabaseName { get; set; }

        public bool UseSSL { get; set; }

        public long WorkspaceID { get; set; }

        /// <summary>
        /// Kept as a string, while UserGuid is a Guid.
        /// </summary>
        public string WorkspaceGuid { get; set; }

        public string WorkspaceName { get; set; }

        public long UserID { get; set; }

        /// <summary>
        /// An empty value makes HostedTeamworkSettings fetch the guid from the account service on
        /// the next read.
        /// </summary>
        public Guid UserGuid { get; set; }

        public string UserEmail { get; set; }

        public string UserName { get; set; }

        public Permissions UserPermissions { get; set; }

        public IEnumerable<CustomPermissionsInfo> CustomPermissions { get; set; }

        /// <summary>
        /// Encrypted with the settings entropy. It is used only when TokenAuthenticationData is
        /// null.
        /// </summary>
        public string UserPassword { get; set; }

        public TokenAuthenticationData TokenAuthenticationData { get; set; }

        public string LocalWorkspaceFullPath { get; set; }

        public int MaxAccounts { get; set; }

        #endregion

        #region Constructor

        public StartupData() { }

        public StartupData(string server, int port, string databaseUser, string databasePassword, long workspaceID, string workspaceGuid, string workspaceName, long userID, Guid userGuid, string userEmail, string userName, bool useSSL, string localWorkspaceFullPath, Permissions userPermissions, IEnumerable<CustomPermissionsInfo> customPermissions, string databaseName, int maxAccounts)
        {
            Server = server;
            Port = port;
            DatabaseUser = databaseUser;
            DatabasePassword = databasePassword;
            WorkspaceID = workspaceID;
            WorkspaceGuid = workspaceGuid;
            WorkspaceName = workspaceName;
            UserID = userID;
            UserGuid = userGuid;
            UserEmail = userEmail;
            UserName = userName;
            UseSSL = useSSL;
            LocalWorkspaceFullPath = localWorkspaceFullPath;
            UserPermissions = userPermissions;
            CustomPermissions = customPermissions;
            DatabaseName = databaseName;
            MaxAccounts = maxAccounts;
        }

        #endregion

        #region Methods


        /// <summary>
        /// Token data takes priority over a password. A password that cannot be decrypted with the
        /// given entropy, or the absence of both credentials, gives false with a null method.
        /// </summary>
        public bool TryCreateAuthenticationMethod(byte[] passwordEntropy, out UserAuthenticationMethod authenticationMethod)
        {
            if (TokenAuthenticationData != null) {
                authenticationMethod = UserAuthenticationMethod.ForToken(TokenAuthenticationData);
                return true;
            }

            if (StringUtil.IsNotNullOrEmpty(UserPassword)) {
                Security.Password password = null;
                if (!HosteamTeamworkPasswordFactory.TryCreateFromEncryptedString(UserPassword, passwordEntropy, out password)) {
                    authenticationMethod = null;
                    return false;
                }
                authenticationMethod = UserAuthenticationMethod.ForPassword(password);
                return true;
            }
            authenticationMethod = null;
            return false;
        }

        /// <summary>
        /// Keeps only one credential by clearing the other, so a later
        /// TryCreateAuthenticationMethod cannot prefer a stale token. user.AuthenticationMethod
        /// must be non-null, and other types leave both fields as they were.
        /// </summary>
        public void UpdateAuthenticationForUser(HostedTeamworkWorkspaceUser user)
        {
            switch (user.AuthenticationMethod.Type) {
                case UserAuthenticationMethodType.Password: {
                    TokenAuthenticationData = null;
                    UserPassword = user.AuthenticationMethod.Password.EncryptedValue;
                    break;
                }
                case UserAuthenticationMethodType.Token: {
                    UserPassword = null;
                    TokenAuthenticationData = user.AuthenticationMethod.TokenData;
                    break;
                }
            }
        }

        #endregion
    }
}
