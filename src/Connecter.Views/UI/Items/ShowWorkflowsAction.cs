/*
 * Builds the Workflows settings dialog for one item version and saves the edits if the user
 * confirms. ExecuteAsync first loads the version's comments, keyed by Guid. It then fills the
 * ParameterSet, with sections that depend on the user's permissions. Next it creates an updater
 * over that same set and those comments, and shows the dialog. Changes are applied only on OK. The
 * comments must be loaded before SetupParameterSet and CreateUpdater run, because both read
 * mComments.
 */
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.UI.Items
{
    internal class ShowWorkflowsAction
    {
        private readonly ISettingsDialog mSettingsDialog;
        private readonly IWorkflowsContainer mWorkflowsContainer;
        private readonly IVersionControlSystem mVersionControlSystem;
        private readonly ShowWorkflowsActionParams mParams;
        private readonly ParameterSet mParameterSet;
        /// <summary>
        /// Stays null until ExecuteAsync fills it. After that it is shared by the activity history
        /// parameters and the updater.
        /// </summary>
        private IReadOnlyDictionary<Guid, IComment> mComments;

        public ShowWorkflowsAction(
            ISettingsDialog settingsDialog,
            IWorkflowsContainer workflowsContainer,
            IVersionControlSystem versionControlSystem,
            ShowWorkflowsActionParams prms)
        {
            mSettingsDialog = settingsDialog;
            mWorkflowsContainer = workflowsContainer;
            mVersionControlSystem = versionControlSystem;
            mParams = prms;
            mParameterSet = new ParameterSet();
        }

        public async Task ExecuteAsync()
        {
            IEnumerable<IComment> comments =
                await mVersionControlSystem.GetCommentsAsync(mParams.Version).ConfigureAwait(false);
            // ToDictionary throws ArgumentException if two comments share a Guid, and the dialog
            // is then never shown.
            mComments = comments.ToDictionary(c => c.Guid);

            SetupParameterSet();

            // The updater works on the same parameter set the dialog edits. The using block
            // disposes it on OK, on cancel, or on an exception.
            using (WorkflowsParameterUpdater updater = CreateUpdater())
            {
                SettingsDialogResult dialogResult =
                    await mSettingsDialog.ShowDialogAsync(CreateSettingsDialogOptons()).ConfigureAwait(false);

                // Any choice other than OK throws away the edits in the parameter set.
                if (dialogResult.UserChoice == DialogUserChoice.OK)
                {
                    await updater.ApplyChangesAsync().ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// A single counter orders the sections: workflow groups first, then the comment box, then
        /// the Activity group. For example, with no workflow permission but with comment
        /// permission, the comment gets 0 and Activity gets 1.
        /// </summary>
        private void SetupParameterSet()
        {
            int orderingPriority = 0;
            if (mVersionControlSystem.HasPermissionsToChangeWorkflowsStatuses())
            {
                // The counter is passed by ref so that the comment and Activity entries continue
                // after the last workflow entry.
                AddWorkflowsParameters(ref orderingPriority);
            }

            if (mVersionControlSystem.HasPermissionsToComment())
            {
                ParameterService.AddEditableCommentParameter(mParameterSet, orderingPriority++);
            }

            var groupDescriptionActivity = new GroupDescription("Activity", orderingPriority++, GroupCollapseOptions.CollapsibleByDefault);
            ParameterService.AddActivityHistoryParams(
                mParameterSet,
                mParams.ActivityHistory,
                mComments,
                groupDescriptionActivity,
                mVersionControlSystem.Publisher,
                mVersionControlSystem.CommentsUpdateInterval,
                showSeparator: true
            );
        }

        /// <summary>
        /// Each workflow gets a non-collapsible group holding a name entry and two status entries:
        /// a read-only current status and an editable selector. Each workflow uses four priority
        /// values; starting from 0, these are group 0, name 1 and statuses 2 and 3, and the next
        /// workflow starts at 4.
        /// </summary>
        private void AddWorkflowsParameters(ref int orderingPriority)
        {
            foreach (WorkflowEnum workflowEnum in mWorkflowsContainer.CreateWorkflowEnums())
            {
                GroupDescription groupDescription = new GroupDescription(orderingPriority++, GroupCollapseOptions.NotCollapsible);
                ParameterService.AddWorkflowParameter(mParameterSet, workflowEnum.Name, groupDescription, orderingPriority++);

                // Only the first status from the version that belongs to this workflow is used.
                Status statusFromThisWorkflow = mParams.Version.Statuses.FirstOrDefault(s => s.IsFromWorkflowWithName(workflowEnum.Name));
                if (statusFromThisWorkflow != null)
                {
                    // The version's status is matched to an enum entry by display name. If nothing
                    // matches, the workflow is shown as if it had no status.
                    StatusEnumValue enumStatus = workflowEnum.Statuses.FirstOrDefault(s => statusFromThisWorkflow.HasName(s.DisplayName));
                    if (enumStatus != null)
                    {
                        ParameterService.AddReadOnlyStatusEnumParam(
                                mParameterSet,
                                enumStatus,
                                groupDescription,
                                orderingPriority++);

                        ParameterService.AddStatusEnumParam(
                             mParameterSet,
                             enumStatus,
                             groupDescription,
                             orderingPriority++);
                    }
                    else
                    {
                        // Shows "none" text and an editable selector preset to the workflow's
                        // NoneStatus.
                        ParameterService.AddNoneTextStatusParameter(
                            mParameterSet,
                            groupDescription,
                            orderingPriority++);
                        ParameterService.AddStatusEnumParam(
                            mParameterSet,
                            workflowEnum.NoneStatus,
                            groupDescription,
                            orderingPriority++);
                    }
                }
                else
                {
                    ParameterService.AddNoneTextStatusParameter(
                        mParameterSet,
                        groupDescription,
                        orderingPriority++);
                    ParameterService.AddStatusEnumParam(
                        mParameterSet,
                        workflowEnum.NoneStatus,
                        groupDescription,
                        orderingPriority++);
                }
            }
        }

        /// <summary>
        /// Reads mComments, so this must run after ExecuteAsync has loaded them.
        /// </summary>
        private WorkflowsParameterUpdater CreateUpdater()
        {
            return new WorkflowsParameterUpdater(
                mWorkflowsContainer,
                mVersionControlSystem,
                mParams.Item,
                mParams.Version,
                mParameterSet,
                mComments
            );
        }

        /// <summary>
        /// Explicit cast from a string to IconID.
        /// </summary>
        private SettingsDialogOptions CreateSettingsDialogOptons()
        {
            return new SettingsDialogOptions(mParameterSet)
            {
                Title = "Workflows",
                IconID = (IconID)"WorkflowsIconGeometry",
                OKButtonCaption = "SAVE"
            };
        }
    }

    /// <summary>
    /// Bundles the item, the version and its activity history. The setters are private, so the
    /// values are fixed once the object is constructed.
    /// </summary>
    internal class ShowWorkflowsActionParams
    {
        public IBaseItem Item { get; private set; }
        public IVersionDetails Version { get; private set; }
        public IEnumerable<VersionActivity> ActivityHistory { get; private set; }

        public ShowWorkflowsActionParams(IBaseItem item, IVersionDetails version, IEnumerable<VersionActivity> activityHistory)
        {
            Item = item;
            Version = version;
            ActivityHistory = activityHistory;
        }
    }
}
