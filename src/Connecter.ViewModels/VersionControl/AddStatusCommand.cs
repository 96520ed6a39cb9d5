/*
 * Attaches a workflow status to the one selected version. It builds a button dialog that lists
 * every status of every workflow in the parent's container and waits for the dialog to finish. If
 * a button set a status, it sends that status with the item and version details to the version
 * control system. Visibility and enablement follow the add-comment rule.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using sybelio.Diagnostics;
using Connecter.Services;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;

namespace Connecter.ViewModels.VersionControl
{
    internal class AddStatusCommand : ViewModelCommand
    {
        private const string Name = "Add Status";
        private readonly VersionControlVersionHistoryViewModel mParent;

        public AddStatusCommand(VersionControlVersionHistoryViewModel parent) : base(Name, false)
        {
            this.mParent = parent;
            this.mTooltip = Name;
            this.mIsVisible = false;
        }

        protected override void OnRefreshProperties()
        {
            base.OnRefreshProperties();
            RefreshIsEnabled();
        }

        async protected override void Execute()
        {
            try
            {
                var status = await this.GetStatusAsync().ConfigureAwait(false);

                if (status != null)
                {
                    var version = mParent.SelectedVersions.First();
                    await mParent.VersionControlSystem.AddStatusToVersionAsync(mParent.Item, version.VersionDetails, status).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Task.Run(() => Log.Error(ex, "Error while adding Status"));
            }
        }

        async private Task<Status> GetStatusAsync()
        {
            // Stays null unless a button callback runs, so closing the dialog without choosing
            // adds nothing.
            Status status = null;

            var options = new MultiButtonDialogOptions("Select status", true);
            foreach (var workflow in mParent.WorkflowsContainer)
            {
                foreach (var workflowStatus in workflow.Statuses)
                {
                    // Each lambda captures its own foreach variable, so a button labelled, for
                    // example, "Review: Approved" sets exactly that status object.
                    options.AddButton(string.Format("{0}: {1}", workflowStatus.WorkflowName, workflowStatus.Name), () => status = workflowStatus, false);
                }
            }

            await mParent.MultiButtonDialog.ShowDialogAsync(options).ConfigureAwait(false);

            // Read after the awaited dialog, so it holds whichever callback ran last, or null.
            return status;
        }

        private void RefreshIsEnabled()
        {
            this.IsVisible = InternalFeaturesState.AreInternalFeaturesEnabled && InternalFeaturesState.IsDebugBuild;
            this.IsEnabled = (mParent.SelectedVersions.Count == 1) && mParent.VersionControlSystem.HasPermissionsToAddVersions();
        }
    }
}
