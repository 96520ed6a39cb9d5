/*
 * Builds a parameter set from an item's activity history and comments, shows it in a settings
 * dialog, and applies any edits only when the user confirms with OK. The parameters are filled in
 * before the updater is created, and the updater only starts tracking value changes when it is
 * constructed. Its using block ends after the dialog and the apply step, so it stays subscribed
 * for the whole time the user can edit.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
namespace Connecter.UI.Items
{
    using Connecter.Model.BusinessObjects;
    using Connecter.Model.Items;
    using Connecter.Services;
    using sybelio;
    internal class ShowActivityHistoryService
    {
        ISettingsDialog mSettingsDialog;
        IWorkflowsContainer mWorkflowsContainer;
        IVersionControlSystem mVersionControlSystem;
        public ShowActivityHistoryService(ISettingsDialog settingsDialog
            , IWorkflowsContainer workflowsContainer
            , IVersionControlSystem versionControlSystem)
        {
            this.mSettingsDialog = settingsDialog;
            this.mWorkflowsContainer = workflowsContainer;
            this.mVersionControlSystem = versionControlSystem;
        }
        /// <summary>
        /// The dialog's buttons are shown only when the parameter set can be edited. If it cannot,
        /// the user has no Save action and nothing is written back.
        /// </summary>
        public async Task ShowActivityHistoryAsync(IBaseItem item
            , IVersionDetails version
            , IEnumerable<VersionActivity> activityHistory
            , IReadOnlyDictionary<Guid, IComment> comments)
        {
            ParameterSet parameterSet = new ParameterSet();
            // The returned flag says whether any editable parameters were added. It drives
            // HideButtons below.
            bool paramSetModifiable = ParameterService.AddActivityHistoryParams(parameterSet
                , activityHistory
                , comments
                , mVersionControlSystem.Publisher
                , mVersionControlSystem.CommentsUpdateInterval
                , false);
            // The using block makes sure the updater detaches from the parameter set's change
            // event even if the dialog or the save throws.
            using (WorkflowsParameterUpdater paramUpdater = CreateUpdater(item
                , version
                , parameterSet
                , comments))
            {
                // Because of ConfigureAwait(false), the code after this await may run on a
                // thread-pool thread rather than the caller's context.
                SettingsDialogResult result = await this.mSettingsDialog.ShowDialogAsync(new SettingsDialogOptions(parameterSet)
                    {
                        Title = "Activity",
                        IconID = "icons_s2",
                        HideButtons = !paramSetModifiable,
                        OKButtonCaption = "SAVE",
                    })
                    .ConfigureAwait(false)
                    ;
                // Any other choice, such as cancel or close, leaves the recorded changes
                // unapplied, and they are dropped when the updater is disposed.
                if (result.UserChoice == DialogUserChoice.OK)
                {
                    await paramUpdater.ApplyChangesAsync().ConfigureAwait(false);
                }
            }
        }
        private WorkflowsParameterUpdater CreateUpdater(IBaseItem item
            , IVersionDetails version
            , ParameterSet parameterSet
            , IReadOnlyDictionary<Guid, IComment> comments)
        {
            return new WorkflowsParameterUpdater(this.mWorkflowsContainer
                , this.mVersionControlSystem
                , item
                , version
                , parameterSet
                , comments);
        }
    }
}
