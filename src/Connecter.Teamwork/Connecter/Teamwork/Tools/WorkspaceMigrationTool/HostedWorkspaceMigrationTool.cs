/*
 * Offers a tool, kept only while a hosted teamwork workspace is active, that moves a personal or
 * serverless teamwork workspace into that hosted workspace. Initialize decides whether the plugin
 * stays. Run starts RunAsync, which stops while a web catalog is active and otherwise lists every
 * available source workspace as a button in a selection dialog. Clicking a button calls
 * TransferWorkspace, which takes the instance lock, shows a loading dialog, builds the matching
 * transfer action through CreateTransferActionAsync and executes it. On success it sends a restart
 * message through the mediator; the batch size for the transfer comes from MigrationToolSettings.
 */
using Connecter.Extensibility;
using Connecter.Messaging;
using Connecter.Personal;
using Connecter.Services;
using Connecter.Threading;
using sybelio.Diagnostics;
using sybelio.IO;
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Tools.WorkspaceMigrationTool
{
    /// <summary>
    /// NonShared gives each importer its own instance, so the lock below serializes transfers only
    /// within one instance.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IToolPlugin))]
    internal class HostedWorkspaceMigrationTool : ToolPluginBase
    {
        private const string ToolName = "Migrate workspace";

        private readonly IFileSystem mFileSystem;
        private readonly IMessageDialog mMessageDialog;
        private readonly IWebCatalogsApi mWebCatalogsApi;
        private readonly IFolderBrowserDialog mFolderBrowserDialog;
        private readonly IMessageMediator mMessageMediator;
        private readonly ITeamworkModuleState mTeamworkModuleState;

        private readonly IMultiButtonDialog mMultiButtonDialog;
        private readonly ILoadingDialogPresenterService mLoadingPresenterService;
        private readonly IPersonalWorkspaceManager mPersonalWorkspaceManager;
        private readonly IServerlessTeamworkWorkspaceManager mServerlessTeamworkWorkspaceManager;

        /// <summary>
        /// Makes a second button click wait until the running transfer has either finished or
        /// failed.
        /// </summary>
        private readonly AsyncLock mAsyncLock = new AsyncLock();
        private readonly MigrationToolSettings mSettings;

        [ImportingConstructor]
        public HostedWorkspaceMigrationTool(IFileSystem fileSystem, IMessageDialog messageDialog, IWebCatalogsApi webCatalogsApi,
            IFolderBrowserDialog folderBrowserDialog, IMessageMediator messageMediator, ITeamworkModuleState teamworkModuleState,
            IPersonalWorkspaceManager personalWorkspaceManager, ILoadingDialogPresenterService loadingPresenterService,
            IMultiButtonDialog multiButtonDialog, IServerlessTeamworkWorkspaceManager serverlessTeamworkWorkspaceManager,
            MigrationToolSettings settings)
            : base(ToolName, PluginAvailability.Enabled | PluginAvailability.Enabled, ToolPluginGroups.Group3, 40)
        {
            mSettings = settings;
            mFileSystem = fileSystem;
            mMessageMediator = messageMediator;
            mMultiButtonDialog = multiButtonDialog;
            mFolderBrowserDialog = folderBrowserDialog;
            mMessageDialog = messageDialog;
            mWebCatalogsApi = webCatalogsApi;
            mTeamworkModuleState = teamworkModuleState;
            mLoadingPresenterService = loadingPresenterService;
            mPersonalWorkspaceManager = personalWorkspaceManager;
            mServerlessTeamworkWorkspaceManager = serverlessTeamworkWorkspaceManager;
        }

        public override PluginInitResult Initialize()
        {
            // Keeps the plugin only when the active workspace is hosted teamwork, because RunAsync
            // casts it to IHostedTeamworkWorkspace on that assumption.
            if (mTeamworkModuleState.ActiveWorkspace != null && mTeamworkModuleState.ActiveWorkspace.WorkspaceType == WorkspaceType.HostedTeamwork)
            {
                return PluginInitResult.Keep;
            }

            return PluginInitResult.Discard;
        }

        public override void Run()
        {
            // Run returns at once; any exception from RunAsync is logged and shown in an error
            // dialog instead of reaching the caller.
            RunAsync().ContinueOnDefaultContext().OnError(ex =>
            {
                Log.Error(ex, "Error while runnig LocalToTeamworkWorkspaceExportTool");
                mMessageDialog.ShowErrorAsync("Error while running tool");
            });
        }

        private async Task RunAsync()
        {
            // Migration is blocked while the destination workspace has an active web catalog: the
            // user is warned and nothing else happens.
            bool isWebCatalogAttached = await mWebCatalogsApi.IsWebCatalogActiveForWorkspaceAsync(((IHostedTeamworkWorkspace)mTeamworkModuleState.ActiveWorkspace).Guid);
            if (isWebCatalogAttached)
            {
                await mMessageDialog.ShowWarnAsync("The migrate workspace operation cannot be performed.\n\nThe Web Catalog for this workspace is active.", "OK");
                return;
            }

            var personalWorkspaces = await mPersonalWorkspaceManager.GetAllWorkspacesAsync();
            var serverlessWorkspaces = await mServerlessTeamworkWorkspaceManager.GetAllWorkspacesAsync();

            // Serverless workspaces come first, then personal ones; Union drops entries that
            // compare equal, and an empty result ends the tool with an info message.
            var allWorkspaces = serverlessWorkspaces.Union(personalWorkspaces).ToArray();
            if (allWorkspaces.Length == 0)
            {
                await mMessageDialog.ShowInfoAsync("No workspaces are available");
                return;
            }

            var options = new MultiButtonDialogOptions
            {
                Caption = "SELECT WORKSPACE",
                CloseOnButtonClick = true
            };
            // Each workspace becomes one button; CloseOnButtonClick dismisses the dialog as soon
            // as one is picked, and the click starts the transfer.
            options.SetButtons(allWorkspaces.Select(CreateWorkspaceButton));

            mMultiButtonDialog.ShowDialog(options);
        }

        private ButtonInfo CreateWorkspaceButton(IWorkspace r)
        {
            // The label is the workspace type in parentheses followed by its location; the click
            // handler captures r and hands it to TransferWorkspace.
            return new ButtonInfo($"({r.WorkspaceType}) {r.Location}", () =>
             {
                 TransferWorkspace(r);
             }, false);
        }

        /// <summary>
        /// Runs as async void from the button callback, so failures are handled inside. The catch
        /// turns any exception into a logged error and an error message in the loading dialog,
        /// including a failed cast for an unsupported workspace type.
        /// </summary>
        private async void TransferWorkspace(IWorkspace workspace)
        {
            using (await mAsyncLock.AcquireLockAsync().ConfigureAwait(false))
            {
                ILoadingDialog loadingDialog = await mLoadingPresenterService.ShowLoadingDialogAsync("Transfering workspace...", false).ConfigureAwait(false);

                // Messages reported by the transfer action replace the loading dialog's text.
                var progress = new Progress<string>(m => loadingDialog.UpdateLoadingMessageAsync(m));

                try
                {
                    var transferAction = await CreateTransferActionAsync(workspace, progress).ConfigureAwait(false);

                    // Execute runs synchronously inside the lock; success is shown only if it
                    // returns without throwing, and RestartApplication is passed as the callback
                    // for that message.
                    transferAction.Execute();
                    loadingDialog.StopLoadingAsync("Transfer successful. Connecter will restart", RestartApplication);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while trying to transfer workspace to teamwork workspace");
                    loadingDialog.StopLoadingAsync(ex, "Could not transfer workspace.\nSomething went very wrong ...");
                }
            }
        }

        private async Task<TransferWorkspaceActionBase> CreateTransferActionAsync(IWorkspace workspace, Progress<string> progress)
        {
            // Access data for the destination, which is the active hosted workspace together with
            // the active user.
            var teamworkModuleInfo = new TeamworkWorkspaceAccessData(mTeamworkModuleState.ActiveUser, mTeamworkModuleState.ActiveWorkspace, mTeamworkModuleState.ApplicationGUID, false);
            var batchCount = mSettings.EntitiesBatchCount;

            // Personal sources need only the destination data. Any other workspace is cast to a
            // serverless teamwork workspace; that cast throws for other types, and the exception
            // lands in TransferWorkspace's catch.
            if (workspace.WorkspaceType == WorkspaceType.Personal)
            {
                return new PersonalToHostedTeamworkWorkspaceTransferAction(mFileSystem, mMessageDialog, mFolderBrowserDialog, teamworkModuleInfo, (Connecter.Model.Personal.IPersonalWorkspace)workspace, progress, batchCount);
            }

            var serverlessWorkspace = (IServerlessTeamworkWorkspace)workspace;

            // A serverless source needs its own access data, built from the user the manager
            // reports for that workspace, so the action receives access data for both source and
            // destination.
            var currentUser = await mServerlessTeamworkWorkspaceManager.GetCurrentUserForWorkspaceAsync(serverlessWorkspace).ConfigureAwait(false);

            var serverlessWorkspaceAccessData = new TeamworkWorkspaceAccessData(currentUser, serverlessWorkspace, mTeamworkModuleState.ApplicationGUID, false);

            return new ServerlessTeamworkToHostedTeamworkWorkspaceTransferAction(mFileSystem, mMessageDialog, mFolderBrowserDialog, serverlessWorkspaceAccessData, teamworkModuleInfo, progress, batchCount);
        }

        private void RestartApplication()
        {
            // Runs as the loading dialog's success callback and sends the restart request as a
            // string message through the mediator.
            mMessageMediator.SendMessage<string>("RestartApplicationMessage");
        }
    }
}
