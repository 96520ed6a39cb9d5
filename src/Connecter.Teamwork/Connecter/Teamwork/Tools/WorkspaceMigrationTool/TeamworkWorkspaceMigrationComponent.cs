/*
 * Starts a copy of the personal workspace into a newly created serverless teamwork workspace.
 * Initialize subscribes to the creation event on the message bus. The handler picks the active
 * personal workspace, or the startup one, and asks the user on the UI thread whether to copy. If
 * they agree, a transfer action runs on a single-slot task factory while a loading dialog shows
 * its progress messages and final outcome.
 */
using System;
using System.ComponentModel.Composition;
using Connecter.Extensibility;
using Connecter.Model.Personal;
using Connecter.Personal;
using Connecter.Services;
using sybelio.Diagnostics;

namespace Connecter.Teamwork.Tools.WorkspaceMigrationTool
{
    [Export(typeof(IApplicationComponent))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class TeamworkWorkspaceMigrationComponent : ApplicationComponentBase
    {
        #region Fields
        /// <summary>
        /// A concurrency level of 1 means queued transfers run one after another, off the calling
        /// thread.
        /// </summary>
        private readonly System.Threading.Tasks.TaskFactory mTaskFactory = new LimitedConcurrencyLevelTaskFactory(1);
        private readonly IDispatcherService mDispatcher;
        private readonly IMessageDialog mMessageDialog;
        private readonly IPersonalModuleState mPersonalModuleState;
        private readonly ITeamworkModuleState mTeamworkModuleState;
        private readonly IPersonalWorkspaceManager mPersonalWorkspaceManager;
        private readonly ILoadingDialogPresenterService mLoadingPresenterService;
        private readonly MigrationToolSettings mSettings;
        #endregion

        #region Constructor

        [ImportingConstructor]
        public TeamworkWorkspaceMigrationComponent(IDispatcherService dispatcher, IMessageDialog messageDialog,
            IPersonalModuleState personalModuleState, ITeamworkModuleState teamworkModuleState, IPersonalWorkspaceManager personalWorkspaceManager,
            ILoadingDialogPresenterService loadingPresenterService, MigrationToolSettings settings)
        {
            mDispatcher = dispatcher;
            mPersonalModuleState = personalModuleState;
            mTeamworkModuleState = teamworkModuleState;
            mMessageDialog = messageDialog;
            mLoadingPresenterService = loadingPresenterService;
            mPersonalWorkspaceManager = personalWorkspaceManager;
            mSettings = settings;
        }
        #endregion

        #region Methods
        public override AppComponentInitResult Initialize()
        {
            // Subscribes before returning; without this registration the component never reacts to
            // new serverless workspaces.
            MessageBus.RegisterEventHandler<ServerlessTeamworkWorkspaceCreated>(OnServerlessTeamworkWorkspaceCreatedDomainEventHandler);
            return AppComponentInitResult.Keep;
        }

        private void TransferLastUsedPersonalToServerlessTeamworkWorkspace(IServerlessTeamworkWorkspace workspace, ITeamworkWorkspaceUser user)
        {
            var personalWorkspace = TryGetPersonalWorkspaceToExport();
            // When there is neither an active nor a startup personal workspace, there is nothing
            // to copy and no question is shown.
            if (personalWorkspace == null)
            {
                return;
            }

            // Dialogs and the loading window are created through the dispatcher so that they run
            // on the UI thread.
            mDispatcher.Invoke(() =>
            {
                var messageResult = mMessageDialog.ShowQuestion("Do you want the data from the Personal workspace to be\n\n" +
                                                                "copied to the Shared Workspace?",
                                                                yesButtonCaption: "Yes, Copy");
                if (messageResult == MessageDialogResult.Yes)
                {
                    // Builds access data for the new workspace and the user from the event, tagged
                    // with this application's GUID.
                    var accessData = new TeamworkWorkspaceAccessData(user, workspace, mTeamworkModuleState.ApplicationGUID, false);

                    var loadingDialog = mLoadingPresenterService.CreateLoadingDialog("Exporting your personal to shared workspace...");
                    // Progress<T> captures the current synchronization context when it is
                    // constructed. Because it is created here inside the dispatcher call, its
                    // callbacks update the dialog on the UI thread.
                    IProgress<string> progress = new Progress<string>(m =>
                    {
                        loadingDialog.UpdateLoadingMessage(m);
                    });
                    // The batch size comes from MigrationToolSettings.EntitiesBatchCount.
                    var action = new PersonalToServerlessTeamworkWorkspaceTransferAction(personalWorkspace, accessData, progress, mSettings.EntitiesBatchCount);

                    // The action runs on the one-slot factory. The error callback logs and shows a
                    // failure text, and the completion callback shows success; both end the
                    // loading dialog.
                    mTaskFactory.StartNew(() => action.Execute()).CaptureContext().
                    OnError(ex =>
                    {
                        Log.Error(ex, "Error while trying to export personal workspace to teamwork workspace");
                        loadingDialog.StopLoading("Could not export personal to shared workspace.\nSomething went very wrong ...");
                    }).
                    WhenDone(() =>
                    {
                        loadingDialog.StopLoading("Export successful");
                    });

                    // The dialog is shown only after the task is queued, so the task's callbacks
                    // can end it.
                    loadingDialog.ShowDialog();
                }

            });
        }

        /// <summary>
        /// Prefers the active personal workspace. Only when that is null does it ask the manager
        /// for the startup workspace, which is cast to IPersonalWorkspace. Returns null if neither
        /// exists.
        /// </summary>
        private IPersonalWorkspace TryGetPersonalWorkspaceToExport()
        {
            var personalWorkspace = mPersonalModuleState.ActiveWorkspace;
            if (personalWorkspace == null)
            {
                IWorkspace startupWorkspace;
                if (mPersonalWorkspaceManager.TryGetStartupWorkspace(out startupWorkspace))
                {
                    personalWorkspace = (IPersonalWorkspace)startupWorkspace;
                }
            }

            return personalWorkspace;
        }
        #endregion

        #region Event Handling
        private void OnServerlessTeamworkWorkspaceCreatedDomainEventHandler(ServerlessTeamworkWorkspaceCreated message)
        {
            // Failures while preparing or starting the copy are logged here instead of reaching
            // the message bus. Errors inside the running action go to its OnError callback.
            try
            {
                TransferLastUsedPersonalToServerlessTeamworkWorkspace(message.Workspace, message.User);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while exporting personal to teamwork workspace");
            }
        }
        #endregion
    }

}
