/*
 * Immutable outcome of activating a hosted workspace, created only through the three factory
 * methods because the constructor is private. Successful always reports the user as logged in and
 * carries the workspace. Canceled and Failed take the login status from the caller and leave
 * Workspace null. Only Failed carries an Exception. Callers should branch on Status before reading
 * Workspace or Exception, since each is null outside its own case.
 */
using Connecter.Teamwork;
using System;

namespace Connecter
{
    public class ActivateHostedTeamworkWorkspaceResult
    {
        public static ActivateHostedTeamworkWorkspaceResult Successful(IHostedTeamworkWorkspace workspace)
        {
            return new ActivateHostedTeamworkWorkspaceResult(WorkspaceActionResult.Successful, ActivateWorkspaceUserLoginStatus.LoggedIn, workspace, null);
        }

        public static ActivateHostedTeamworkWorkspaceResult Canceled(ActivateWorkspaceUserLoginStatus userLoginStatus)
        {
            return new ActivateHostedTeamworkWorkspaceResult(WorkspaceActionResult.Canceled, userLoginStatus, null, null);
        }

        public static ActivateHostedTeamworkWorkspaceResult Failed(ActivateWorkspaceUserLoginStatus userLoginStatus, Exception ex)
        {
            return new ActivateHostedTeamworkWorkspaceResult(WorkspaceActionResult.Failed, userLoginStatus, null, ex);
        }

        private ActivateHostedTeamworkWorkspaceResult(WorkspaceActionResult status, ActivateWorkspaceUserLoginStatus userLoginStatus, IHostedTeamworkWorkspace workspace, Exception exception)
        {
            Status = status;
            Workspace = workspace;
            Exception = exception;
            UserLoginStatus = userLoginStatus;
        }

        public WorkspaceActionResult Status { get; private set; }

        public ActivateWorkspaceUserLoginStatus UserLoginStatus { get; private set; }

        public Exception Exception { get; private set; }

        public IHostedTeamworkWorkspace Workspace { get; private set; }
    }
}
