using System;
using Connecter.Messaging;
using Connecter.Personal;
using Connecter.Services;
using Connecter.Teamwork;
using System.Threading.Tasks;

namespace Connecter.ViewModels.Workspaces
{
    /// <summary>
    /// Activates the given workspace.
    /// </summary>
    internal class ActivateWorkspaceAction
    {
        private readonly IMessageMediator mMessageMediator;
        private readonly IPersonalWorkspaceManager mPersonalWorkspaceManager;
        private readonly ILoadingDialogPresenterService mLoadingDialogPresenter;
        private readonly IServerlessTeamworkWorkspaceManager mServerlessTeamworkWorkspaceManager;
        private readonly IWorkspace mWorkspace;

        /// <summary>
        /// Creates a new action.
        /// </summary>
        /// <param name="messageMediator">The message mediator.</param>
        /// <param name="personalWorkspaceManager">The personal workspace manager.</param>
        /// <param name="loadingDialogPresenter">The loading dialog presenter.</param>
        /// <param name="serverlessTeamworkWorkspaceManager">The serverless hosted workspace manager.</param>
        /// <param name="prms">The parameters for this action.</param>
        public ActivateWorkspaceAction(IMessageMediator messageMediator, IPersonalWorkspaceManager personalWorkspaceManager, ILoadingDialogPresenterService loadingDialogPresenter, IServerlessTeamworkWorkspaceManager serverlessTeamworkWorkspaceManager, ActivateWorkspaceActionParams prms)
        {
            this.mMessageMediator = messageMediator;
            this.mLoadingDialogPresenter = loadingDialogPresenter;
            this.mPersonalWorkspaceManager = personalWorkspaceManager;
            this.mServerlessTeamworkWorkspaceManager = serverlessTeamworkWorkspaceManager;
            this.mWorkspace = prms.Workspace;
        }

        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <returns>The result of the action.</returns>
        public async Task<WorkspaceActionResult> ExecuteAsync()
        {
            // This starts at None, but every path below overwrites it with either Successful or
            // Failed.
            var result = WorkspaceActionResult.None;
            // The dialog is shown before the try block, so if showing it throws, the exception
            // reaches the caller and no result is returned.
            var loadingDialog = await mLoadingDialogPresenter.ShowLoadingDialogAsync(ActionMessages.GetActivatingWorkspaceDialogText(mWorkspace), false);

            try
            {
                // The workspace type is matched against each manager in turn. Types that neither
                // manager owns throw, and that exception lands in the catch block as a failure.
                if (mWorkspace.WorkspaceType == mServerlessTeamworkWorkspaceManager.WorkspaceType)
                    await mServerlessTeamworkWorkspaceManager.SetStartupWorkspaceAsync(mWorkspace);
                else if (mWorkspace.WorkspaceType == mPersonalWorkspaceManager.WorkspaceType)
                    await mPersonalWorkspaceManager.SetStartupWorkspaceAsync(mWorkspace);
                else
                    throw new NotSupportedException("This workspace type is not supported");

                // The activation message is sent only after the dialog has closed, so listeners
                // never react while the dialog is still visible.
                await loadingDialog.StopLoadingAndWaitToCloseAsync(ActionMessages.GetTextOnSuccessfulActivation(mWorkspace));

                mMessageMediator.SendMessage(new ActivateWorkspaceMessage(this.mWorkspace));
                result = WorkspaceActionResult.Successful;
            }
            catch (Exception ex)
            {
                // Any exception, including a failure of the activation message send, is turned
                // into a dialog error text and a Failed result and is not rethrown.
                loadingDialog.StopLoading(ActionMessages.GetErrorMessageFromException(ex));
                result = WorkspaceActionResult.Failed;
            }

            return result;
        }
    }

    /// <summary>
    /// The parameters for the activate workspace action.
    /// </summary>
    internal class ActivateWorkspaceActionParams
    {
        /// <summary>
        /// The workspace to be activated.
        /// </summary>
        public IWorkspace Workspace { get; private set; }

        /// <summary>
        /// Creates new parameters for the action.
        /// </summary>
        /// <param name="workspace">The workspace to be activated.</param>
        public ActivateWorkspaceActionParams(IWorkspace workspace)
        {
            this.Workspace = workspace;
        }
    }
}
