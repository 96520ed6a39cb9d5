/*
 * Sets the given workspace as the startup workspace through the manager whose WorkspaceType
 * matches it, while a loading dialog is shown. ExecuteAsync opens the dialog and awaits
 * SetStartupWorkspaceAsync. On success it closes the dialog and sends an ActivateWorkspaceMessage;
 * an exception inside the try instead stops the dialog with an error text and yields Failed. The
 * workspace and hosted user are fixed at construction from the params object.
 */
using System;
using System.Threading.Tasks;
using Connecter.Messaging;
using Connecter.Personal;
using Connecter.Services;
using Connecter.Teamwork;

namespace Connecter.Workspaces
{
    internal class ActivateWorkspaceAction
    {
        private readonly IMessageMediator mMessageMediator;
        private readonly IPersonalWorkspaceManager mPersonalWorkspaceManager;
        private readonly ILoadingDialogPresenterService mLoadingDialogPresenter;
        private readonly IHostedTeamworkWorkspaceManager mHostedTeamworkWorkspaceManager;
        private readonly IServerlessTeamworkWorkspaceManager mServerlessTeamworkWorkspaceManager;
        private readonly IWorkspace mWorkspace;
        private readonly IHostedTeamworkWorkspaceUser mHostedWorkspaceUser;
        #region Constructors

        public ActivateWorkspaceAction(IMessageMediator messageMediator,
                                       IPersonalWorkspaceManager personalWorkspaceManager,
                                       ILoadingDialogPresenterService loadingDialogPresenter,
                                       IServerlessTeamworkWorkspaceManager serverlessTeamworkWorkspaceManager,
                                       IHostedTeamworkWorkspaceManager hostedTeamworkWorkspaceManager,
                                       ActivateWorkspaceActionParams prms)
        {
            mMessageMediator = messageMediator;
            mLoadingDialogPresenter = loadingDialogPresenter;
            mPersonalWorkspaceManager = personalWorkspaceManager;
            mHostedTeamworkWorkspaceManager = hostedTeamworkWorkspaceManager;
            mServerlessTeamworkWorkspaceManager = serverlessTeamworkWorkspaceManager;
            mWorkspace = prms.Workspace;
            mHostedWorkspaceUser = prms.HostedWorkspaceUser;
        }

        #endregion Constructors

        /// <summary>
        /// Never throws for a failed switch; any exception becomes WorkspaceActionResult.Failed and
        /// its readable message is shown in the loading dialog.
        /// </summary>
        public async Task<WorkspaceActionResult> ExecuteAsync()
        {
            WorkspaceActionResult result;
            // The dialog is opened before the try, so an exception while showing it is not caught
            // here and reaches the caller.
            var loadingDialog = await mLoadingDialogPresenter.ShowLoadingDialogAsync("Activating workspace...");
            try
            {
                await SetStartupWorkspaceAsync();
                // The dialog is stopped before the message is sent, so whatever reacts to
                // ActivateWorkspaceMessage runs after loading has ended.
                await loadingDialog.StopLoadingAsync();
                // The message is sent only after the startup workspace was set without throwing;
                // if sending throws, the catch below still turns it into Failed.
                mMessageMediator.SendMessage(new ActivateWorkspaceMessage(mWorkspace));
                result = WorkspaceActionResult.Successful;
            }
            catch (Exception ex)
            {
                // The failure path uses the StopLoading overload that takes the text built from
                // the exception, and no activation message is sent.
                loadingDialog.StopLoading(WorkspacesActionMessages.GetErrorMessageFromException(ex));
                result = WorkspaceActionResult.Failed;
            }
            return result;
        }

        private async Task SetStartupWorkspaceAsync()
        {
            // The checks run in the order serverless, personal, hosted, and the first manager
            // whose WorkspaceType equals the workspace's type handles it.
            if (mWorkspace.WorkspaceType == mServerlessTeamworkWorkspaceManager.WorkspaceType)
            {
                await mServerlessTeamworkWorkspaceManager.SetStartupWorkspaceAsync(mWorkspace);
            }
            else if (mWorkspace.WorkspaceType == mPersonalWorkspaceManager.WorkspaceType)
            {
                await mPersonalWorkspaceManager.SetStartupWorkspaceAsync(mWorkspace);
            }
            else if (mWorkspace.WorkspaceType == mHostedTeamworkWorkspaceManager.WorkspaceType)
            {
                // Only the hosted path uses the hosted user; for the other types
                // mHostedWorkspaceUser is ignored.
                await mHostedTeamworkWorkspaceManager.SetStartupWorkspaceAsync(mHostedWorkspaceUser, mWorkspace);
            }
            else
            {
                // An unmatched type throws here, and ExecuteAsync catches this and returns Failed.
                throw new NotSupportedException("This workspace type is not supported");
            }
        }
    }
}
