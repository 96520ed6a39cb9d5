/*
 * Command that shows the workflows for the single selected version in the version history view
 * through the parent's workflows presenter service. Visibility comes from the workflow-or-comment
 * permission check at construction, and any exception thrown while showing is logged.
 */
using Connecter.Model.Items;
using Connecter.UI.Items;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.ViewModels.VersionControl
{
    internal class ViewWorkflowsForVersionCommand : ViewModelCommand
    {
        private readonly VersionControlVersionHistoryViewModel mParent;
        private IVersionControlSystem VersionControlSystem => mParent.VersionControlSystem;

        public ViewWorkflowsForVersionCommand(
            VersionControlVersionHistoryViewModel parent) : base("Workflows", true)
        {
            mParent = parent;
            mTooltip = "Workflows";
            mIsVisible = false;
            // Only the second assignment counts, so visibility is fixed by this permission check
            // at construction.
            mIsVisible = VersionControlSystem.HasPermissionsForWorkflowsOrComments();
        }
        
        protected async override void Execute()
        {
            try
            {
                // The selection count is checked at execution time; with 0 or 2+ versions selected
                // the command returns without showing anything.
                if (mParent.SelectedVersions.Count != 1)
                {
                    return;
                }
                var selectedVersion = mParent.SelectedVersions.First();
                await mParent.VersionWorkflowsPresenterService.ShowAsync(mParent.Item, selectedVersion.VersionDetails);
            }
            catch (Exception ex)
            {
                // Because the method is async void, exceptions must be caught here; the error is
                // logged on a thread-pool task without being awaited.
                Task.Run(() => sybelio.Diagnostics.Log.Error(ex, "Error while showing workflows"));
            }
        }
    }
}
