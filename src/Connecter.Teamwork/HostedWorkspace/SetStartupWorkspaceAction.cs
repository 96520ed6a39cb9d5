/*
 * Prepares a hosted workspace to be reopened at startup by running four steps in a fixed order:
 * initialize workspace metadata, fetch the user's workspace status from the server, reject an
 * account that is live in another application instance, then store startup data. Each step reports
 * failure by throwing a Workspace exception, which stops the rest, so nothing is saved unless
 * every earlier step passes. The server step fills mWorkspaceStatus and the save step reads it.
 */
using sybelio.Diagnostics;
using Npgsql;
using System;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Connecter.Teamwork.HostedWorkspace
{
    internal class SetStartupWorkspaceAction
    {
        private readonly string mApplicationGUid;
        private readonly HostedTeamworkSettings mSettings;
        private readonly HostedTeamworkWorkspace mWorkspace;
        private readonly HostedTeamworkWorkspaceUser mUser;
        /// <summary>
        /// Stays null if the server call fails with anything other than Unauthorized, which
        /// SaveStartupData then turns into a WorkspaceException.
        /// </summary>
        private UserWorkspaceStatus mWorkspaceStatus = null;

        public SetStartupWorkspaceAction(string applicationGuid, HostedTeamworkSettings settings, HostedTeamworkWorkspace workspace, HostedTeamworkWorkspaceUser user)
        {
            mUser = user;
            mSettings = settings;
            mWorkspace = workspace;
            mApplicationGUid = applicationGuid;
        }
        
        public async Task ExecuteAsync()
        {
            await InitializeWorkspaceAsync().ConfigureAwait(false);
           
            //Get more information about the user from the server         
            await TryGetWorkspaceStatusFromServerAsync().ConfigureAwait(false);
            
            CheckIfAccountIsAlreadyInUse();
            SaveStartupData();
        }
        
        private async Task InitializeWorkspaceAsync()
        {
            bool isAlreadyInitialized = false;

            try
            {                
                //Register workspace metadata                
                var result = await HostedTeamworkWorkspaceInitializer.InitializeWorkspaceAsync(mUser, mWorkspace).ConfigureAwait(false);
                isAlreadyInitialized = result.IsAlreadyInitialized;
            }
            catch (PostgresException psEx)
            {
                if (psEx.SqlState == "42501") //this is the Insufficient privilege error code
                {
                    throw new WorkspaceAccessException("Insufficient privilege", psEx);
                }
                else
                {
                    throw new WorkspaceException("Error while trying to initialize the workspace", psEx);
                }
            }
            catch (NpgsqlException npgEx)
            {
                // Reached only for Npgsql errors that are not PostgresException, such as a failed
                // connection, because PostgresException derives from NpgsqlException and is caught
                // first.
                throw new WorkspaceConnectionException("Error while trying to connect to workspace", npgEx);
            }
            
            // Only a workspace that was already initialized is probed for accessibility; a freshly
            // initialized one skips this check.
            if(isAlreadyInitialized && ! PostgresDbService.IsWorkspaceAccessible(mWorkspace))
            {
                throw new WorkspaceNotAccessibleException("Workspace is not accessbile");
            }
        }

       
        private async Task TryGetWorkspaceStatusFromServerAsync()
        {
            try
            {                
                //tenant servers will return extra information such as permissions
                mWorkspaceStatus = await ConnecterAppApi.GetWorkspaceStatusAsync(mUser, mWorkspace).ConfigureAwait(false);
               
            }            
            catch (sybelio.api.Exceptions.RestAPIServerException serverExc)
            {
                // Other status codes fall through silently, leaving mWorkspaceStatus null.
                if (serverExc.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new WorkspaceAccessException("Invalid email or password");
                }
            }
            catch (Exception exc)
            {
                // Non-REST errors are only logged here; the failure surfaces later in
                // SaveStartupData.
                Log.Error(exc, "Error while trying to get workspace status for user {0}", mUser.Email);
            }
        }


        private void CheckIfAccountIsAlreadyInUse()
        {
            bool isAccountInUse = false;
            try
            {
                using (ReadOnlyWorkspaceMetadataDatabaseContext ctx = new ReadOnlyWorkspaceMetadataDatabaseContext(mWorkspace))
                {
                    //Verify if connection is already active
                    ActiveConnectionInfo connection = ctx.ActiveConnections.FirstOrDefault(c => c.UserID == mUser.ID);

                    var now = DateTime.UtcNow;

                    // In use only when all three conditions hold: e.g. a row with a different GUID
                    // expiring in the future blocks, while a row with this GUID or an already
                    // expired one does not.
                    isAccountInUse = (connection != null && connection.ApplicationGUID != mApplicationGUid && connection.Expires > now);
                }
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Error while trying to verify connection to the workspace");
                // Any database error, including failure to open the context, is reported as not
                // accessible.
                throw new WorkspaceNotAccessibleException("Workspace is not accessbile", exc);
            }

            if (isAccountInUse)
            {
                // Thrown outside the try so it is not caught and rewrapped as
                // WorkspaceNotAccessibleException.
                throw new WorkspaceAccessException("This account is already in use");
            }
        }


        private void SaveStartupData()
        {                    
            if (mWorkspaceStatus == null)
            {
                throw new WorkspaceException("Error while trying to get workspace status", null);
            }

            //Save auth data to be used to reopen the workspace
            StartupData data = StartupData.Create(mUser, mWorkspace, mWorkspaceStatus.Permissions, mWorkspaceStatus.CustomPermissions == null ? Enumerable.Empty<CustomPermissionsInfo>() : mWorkspaceStatus.CustomPermissions, mWorkspaceStatus.max_accounts);

            //Save the hosted workspace path
            mSettings.SaveLocalWorkspaceFullPath(mWorkspace);          
            
            // Startup data is stored only after the workspace path has been saved.
            mSettings.SetStartupData(data);
        }


    }
}
