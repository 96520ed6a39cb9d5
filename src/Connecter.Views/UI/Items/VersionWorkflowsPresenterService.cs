/*
 * Exports a shared MEF service that opens the workflows dialog for a version. For each request it
 * loads the version's activity history and packs it with the item and version into parameters. It
 * then runs a new ShowWorkflowsAction, so no dialog state carries over between calls. The explicit
 * interface members forward IDialogPresenterService state and events to the base class.
 */
using Connecter.Services;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Connecter.UI.Items
{
    /// <summary>
    /// The Shared creation policy means the container hands out one instance. Its injected services
    /// are therefore shared by every request.
    /// </summary>
    [Export(typeof(IVersionWorkflowsPresenterService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class VersionWorkflowsPresenterService
        : DialogPresenterServiceBase<IVersionWorkflowsPresenterService, ShowVersionWorkflowsOptions>, IVersionWorkflowsPresenterService
    {
        private readonly ISettingsDialog mSettingsDialog;
        private readonly Model.Items.IWorkflowsContainer mWorkflowsContainer;
        private readonly Model.Items.IVersionControlSystem mVersionControlSystem;
        
        [ImportingConstructor]
        public VersionWorkflowsPresenterService(
            IDispatcherService dispatcher,
            ISettingsDialog settingsDialog,
            Model.Items.IWorkflowsContainer workflowsContainer,
            Model.Items.IVersionControlSystem versionControlSystem)
            : base(dispatcher)
        {
            mSettingsDialog = settingsDialog;
            mWorkflowsContainer = workflowsContainer;
            mVersionControlSystem = versionControlSystem;
        }

        public async Task ShowAsync(ShowVersionWorkflowsOptions options)
        {
            // The activity history must arrive before the action is built, because
            // ShowWorkflowsActionParams takes it at construction.
            var versionActivityHistory = await mVersionControlSystem.GetActivityHistoryAsync(options.Version).ConfigureAwait(false);
            var action = new ShowWorkflowsAction(
                mSettingsDialog, mWorkflowsContainer, mVersionControlSystem, new ShowWorkflowsActionParams(options.Item, options.Version, versionActivityHistory));
            await action.ExecuteAsync().ConfigureAwait(false);
        }


        /// <summary>
        /// These explicit implementations pass IDialogPresenterService's open flag and its open and
        /// close events through to the base class's members.
        /// </summary>
        bool IDialogPresenterService.IsDialogOpened => base.IsDialogOpened;
        event System.EventHandler IDialogPresenterService.DialogOpened
        {
            add => base.DialogOpened += value;
            remove => base.DialogOpened -= value;
        } 
        event System.EventHandler IDialogPresenterService.DialogClosed
        {
            add => base.DialogClosed += value;
            remove => base.DialogClosed -= value;
        }  
    }
}
