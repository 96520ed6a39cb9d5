/*
 * Shows workflows for the file content version held by the parent's current content view, not for
 * the versions selected in the list. Visibility comes once from the workflows-or-comments
 * permission. The command is enabled only while a content view with a non-null file version
 * exists. Execution passes that version and the item to the workflows presenter service and logs
 * any exception.
 */
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.UI.Items;
using System;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels.VersionControl
{
    class ViewWorkflowsCommand : ViewModelCommand
    {
        readonly VersionControlVersionHistoryViewModel mParent;
        private IVersionControlSystem VersionControlSystem => mParent.VersionControlSystem;
        private CurrentContentViewModel CurrentContentViewModel => mParent.CurrentContentViewModel;

        public ViewWorkflowsCommand(VersionControlVersionHistoryViewModel parent)
          : base("Workflows", false)
        {
            mParent = parent;
            mTooltip = "Workflows";
            mIsVisible = false;

            mIsVisible = VersionControlSystem.HasPermissionsForWorkflowsOrComments();
        }

        protected override void OnRefreshProperties()
        {
            base.OnRefreshProperties();
            RefreshIsEnabled();
        }

        protected override async void Execute()
        {
            try
            {
                // The version is read at execution time, so it reflects the content view's state
                // now, not at the last refresh.
                IVersionDetails versionDetails = CurrentContentViewModel.FileContentVersion;
                // A null version makes the command do nothing, with no message and no log entry.
                if (versionDetails != null)
                    await mParent.VersionWorkflowsPresenterService.ShowAsync(mParent.Item, versionDetails);
            }
            catch (Exception ex)
            {
                Task.Run(() => sybelio.Diagnostics.Log.Error(ex, "Error while showing workflows"));
            }
        }

        /// <summary>
        /// Both the content view and its file version must be present; either being null disables
        /// the command.
        /// </summary>
        private void RefreshIsEnabled() => IsEnabled = CurrentContentViewModel != null && CurrentContentViewModel.FileContentVersion != null;
    }
}
