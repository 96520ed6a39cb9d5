/*
 * Opens the activity history for a single selected version of the parent view's item. Visibility
 * is set once from the workflows-or-comments permission. Enablement tracks whether exactly one
 * version is selected. Execution hands that version's details and the item to the activity
 * presenter service, logging any failure.
 */
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.UI.Items;
using System;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using System.Linq;

namespace Connecter.ViewModels.VersionControl
{
    class ViewActivityCommand : ViewModelCommand
    {
        readonly VersionControlVersionHistoryViewModel mParent;
        private IVersionControlSystem VersionControlSystem => mParent.VersionControlSystem;
        private IVersionActivityHistoryPresenterService VersionActivityHistoryPresenterService => mParent.VersionActivityHistoryPresenterService;

        public ViewActivityCommand(VersionControlVersionHistoryViewModel parent)
          : base("Activity", false)
        {
            mParent = parent;
            mTooltip = "Activity";
            mIsVisible = VersionControlSystem.HasPermissionsForWorkflowsOrComments();
        }

        protected override void OnRefreshProperties()
        {
            // The base refresh runs first, and then this command's own enabled rule is applied.
            base.OnRefreshProperties();
            RefreshIsEnabled();
        }

        protected override async void Execute()
        {
            try
            {
                // With exactly one selection, First returns that version. If the selection is
                // empty, First throws InvalidOperationException, which the catch below logs.
                IVersionDetails versionDetails = mParent.SelectedVersions.First().VersionDetails;
                await VersionActivityHistoryPresenterService.ShowAsync(mParent.Item, versionDetails);
            }
            catch (Exception ex)
            {
                Task.Run(() => sybelio.Diagnostics.Log.Error(ex, "Error while showing activity"));
            }
        }

        /// <summary>
        /// Two or more selected versions disable the command, as does none.
        /// </summary>
        private void RefreshIsEnabled() => IsEnabled = mParent.SelectedVersions.Count == 1;
    }
}
