/*
 * Exposes workspace validation as a tool plugin, exported through MEF with a new instance per
 * import. Initialize keeps the plugin only when the active workspace is personal or teamwork. Run
 * shows a loading dialog and dispatches on the active workspace type to the matching validation
 * action. It stops the loading dialog whether validation finishes or throws, while the actions
 * themselves show the result dialogs.
 */
using Connecter.Extensibility;
using Connecter.Personal;
using Connecter.Services;
using Connecter.Teamwork;
using sybelio.Diagnostics;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Connecter.Components.WorkspaceValidation
{
    [Export(typeof(IToolPlugin))]
	[PartCreationPolicy(CreationPolicy.NonShared)]    
    class WorkspaceValidationTool : ToolPluginBase
    {
        /// <summary>
        /// Passed to the base constructor as the tool's display name.
        /// </summary>
        private const string ToolName = "Validate Current Workspace";

        private readonly IMessageDialog mMessageDialog;
        private readonly ISettingsManager mSettingsManager;
        private readonly IPersonalWorkspaceManager mPersonalWorkspaceManager;
        private readonly ILoadingDialogPresenterService mLoadingDialogPresenterService;
        private readonly IServerlessTeamworkWorkspaceManager mServerlessTeamworkWorkspaceManager;

        [ImportingConstructor]
        public WorkspaceValidationTool(
            IMessageDialog messageDialog,
            ISettingsManager settingsManager,
            IPersonalWorkspaceManager personalWorkspaceManager,
            ILoadingDialogPresenterService loadingDialogPresenterService,
            IServerlessTeamworkWorkspaceManager serverlessTeamworkWorkspaceManager)
            : base(ToolName, PluginAvailability.FullVersion, ToolPluginGroups.Group3, 60d)
        {
            mMessageDialog = messageDialog;
            mSettingsManager = settingsManager;
            mPersonalWorkspaceManager = personalWorkspaceManager;
            mLoadingDialogPresenterService = loadingDialogPresenterService;
            mServerlessTeamworkWorkspaceManager = serverlessTeamworkWorkspaceManager;
        }

        public override PluginInitResult Initialize()
        {
            // Every other workspace type returns Discard. The check reads the active workspace as
            // it is at initialization time.
            if (mSettingsManager.ActiveWorkspace.WorkspaceType == WorkspaceType.Personal || mSettingsManager.ActiveWorkspace.WorkspaceType == WorkspaceType.Teamwork)
                return PluginInitResult.Keep;
            else
                return PluginInitResult.Discard;
        }

        public override async void Run()
        {
            // The loading dialog is obtained before the try, so a failure to show it leaves
            // nothing to stop. Once it is shown, the finally block stops it even when validation
            // throws.
            var loadingDialog = await mLoadingDialogPresenterService.ShowLoadingDialogAsync("Validating workspace").ConfigureAwait(false);
            try
            {
                await ValidateWorkspaceAsync().ConfigureAwait(false);
            }
            finally
            {
                loadingDialog.StopLoadingAsync();
            }
        }

        private async Task ValidateWorkspaceAsync()
        {
            var activeWorkspace = mSettingsManager.ActiveWorkspace;

            // Any workspace that is not personal is cast to IServerlessTeamworkWorkspace, relying
            // on Initialize having kept the plugin only for personal and teamwork workspaces.
            if (activeWorkspace.WorkspaceType == WorkspaceType.Personal)
            {
                await ValidatePersonalWorkspaceAsync((Model.Personal.IPersonalWorkspace)activeWorkspace).ConfigureAwait(false);
            }
            else
            {
                await ValidateTeamworkWorkspaceAsync((IServerlessTeamworkWorkspace)activeWorkspace).ConfigureAwait(false);
            }            
        }

        private async Task ValidatePersonalWorkspaceAsync(Model.Personal.IPersonalWorkspace workspace)
        {
            // A fresh action and params object is built for each run, so no state carries over
            // between validations.
            var action = new ValidatePersonalWorkspaceAction(mMessageDialog, mPersonalWorkspaceManager,  new ValidatePersonalWorkspaceActionParams(workspace));
            await action.ExecuteAsync().ConfigureAwait(false);
        }

        private async Task ValidateTeamworkWorkspaceAsync(IServerlessTeamworkWorkspace workspace)
        {
            var action = new ValidateServerlessTeamworkWorkspaceAction(mMessageDialog, mServerlessTeamworkWorkspaceManager, new ValidateServerlessTeamworkWorkspaceActionParams(workspace));
            await action.ExecuteAsync().ConfigureAwait(false);
        }
    }
}
