using sybelio.Diagnostics;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Teamwork.HostedWorkspace
{
    /// <summary>
    /// Works out a single access status for one user and workspace, combining the online service
    /// answer with checks against the workspace database.
    /// </summary>
    internal class GetWorkspaceStatusAction
    {
        private readonly string mApplicationGuid;
        private readonly HostedTeamworkWorkspaceUser mUser;
        private readonly HostedTeamworkWorkspace mWorkspace;

        public GetWorkspaceStatusAction(string applicationGuid, HostedTeamworkWorkspaceUser user, HostedTeamworkWorkspace workspace)
        {
            mUser = user;
            mWorkspace = workspace;
            mApplicationGuid = applicationGuid;
        }
        
        public async Task<HostedWorkspaceStatus> ExecuteAsync()
        {
            // Starts as NotAvailable, so a failed service call with any exception other than bad
            // credentials ends here and skips the database checks.
            HostedWorkspaceStatus status = HostedWorkspaceStatus.NotAvailable;
            int maxAccounts = 0;

            try
            {
                UserWorkspaceStatus response = await ConnecterAppApi.GetWorkspaceStatusAsync(mUser, mWorkspace).ConfigureAwait(false);
                status = response.Status;
                maxAccounts = response.max_accounts;
            }
            catch (Exception exc)
            {
                Log.Error(exc, "Error while trying to get workspace status");
                if (exc is InvalidUsernameOrPasswordExeption)
                {
                    status = HostedWorkspaceStatus.InvalidAccountEmailOrPassword;
                }
            }

            // Database checks run only when the service reports Available; every other status is
            // returned unchanged.
            if (status == HostedWorkspaceStatus.Available)
            {
                if (! PostgresDbService.IsWorkspaceAccessible(mWorkspace))
                {
                    status = HostedWorkspaceStatus.NotAccessible;
                }
                else
                {
                    try
                    {
                        using (var ctx = new WorkspaceMetadataDatabaseContext(mWorkspace))
                        {
                            var now = DateTime.UtcNow;

                            // A max_accounts of zero or less turns the seat check off.
                            if (maxAccounts > 0)
                            {
                                //when the connecter app is installed get the number of active sessions too
                                int currentActiveAccounts = ctx.ActiveConnections.Count(c => c.UserID != mUser.ID);
                                if (currentActiveAccounts >= maxAccounts)
                                {
                                    status = HostedWorkspaceStatus.MaxAccountsLimitReached;
                                }
                            }

                            ActiveConnection activeConnection = ctx.ActiveConnections.FirstOrDefault(c => c.UserID == mUser.ID);
                            // A live connection from another application instance wins over
                            // MaxAccountsLimitReached, since this check runs last.
                            if (activeConnection != null && activeConnection.ApplicationGUID != mApplicationGuid && activeConnection.Expires > now)
                            {
                                status = HostedWorkspaceStatus.AccountAlreadyInUse;
                            }
                        }
                    }
                    catch(Exception exc)
                    {
                        Log.Error(exc, "Error while trying to access get active connection");
                        // Any database error while checking connections turns the status into
                        // NotAccessible.
                        status = HostedWorkspaceStatus.NotAccessible;
                    }                    
                }
            }
           
            return status;
        }
    }
}
