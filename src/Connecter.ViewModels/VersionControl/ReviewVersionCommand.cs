/*
 * Downloads the selected versions of the parent's item for local review, asking for a download
 * folder and retrying once when the configured folder is unset or missing. Execute starts the
 * asynchronous review, then refreshes the enabled state right away and again when the review task
 * finishes. While the download runs, the reviewing flag on each selected version view model keeps
 * the command disabled. Visibility is decided once at construction from the download permission.
 */
using System;
using System.Linq;

using sybelio.Diagnostics;

using Connecter.Model.Items;
using Connecter.IO;
using Connecter.Services;
using Connecter.UI;

namespace Connecter.ViewModels.VersionControl
{
    internal class ReviewVersionCommand : ViewModelCommand
    {
        private readonly VersionControlVersionHistoryViewModel mParent;

        private IFolderBrowserDialog FolderBrowserDialog
        {
            get { return mParent.FolderBrowserDialog; }
        }

        private IVersionControlSystem VersionControlSystem
        {
            get { return mParent.VersionControlSystem; }
        }

        public ReviewVersionCommand(VersionControlVersionHistoryViewModel parent)
            : base("Review", false)
        {
            mParent = parent;

            mTooltip = "Download locally versioned content to review";
            mIsVisible = VersionControlSystem.HasPermissionsToDownloadVersionForReview();
        }

        protected override void OnRefreshProperties()
        {
            base.OnRefreshProperties();

            RefreshIsEnabled();
        }

        protected override void Execute()
        {
            // ReviewRevisionsAsync sets the reviewing flags before its first await, so the refresh
            // that follows already sees them and disables the command.
            ReviewRevisionsAsync().CaptureContext().WhenFinishes(() => RefreshIsEnabled());

            RefreshIsEnabled();
        }

        private async System.Threading.Tasks.Task ReviewRevisionsAsync()
        {
            // The selection is copied into an array so the finally block clears the same view
            // models it flagged, even if the selection changes during the await.
            var versionViewModel = mParent.SelectedVersions.ToArray();

            foreach (var v in versionViewModel)
            {
                v.IsReviewingVersion = true;
            }

            try
            {
                var revisionDetails = versionViewModel.Select(vm => vm.VersionDetails).ToArray();
                var reviewResult = await VersionControlSystem.ReviewRevisionsAsync(mParent.Item, revisionDetails);

                // Only these two folder statuses lead to the folder prompt; any other status ends
                // the review with no further action.
                if ((reviewResult.Status == ReviewVersionsStatus.VersionDownloadsDirectoryMissing) || (reviewResult.Status == ReviewVersionsStatus.VersionDownloadsDirectoryNotSet))
                {
                    var directoryPath = await FolderBrowserDialog.BrowseForFolderAsync("Select folder");

                    // If the dialog is cancelled with no path, the setting stays unchanged and the
                    // review is not retried.
                    if (directoryPath.IsNotNullOrEmpty())
                    {
                        VersionControlSystem.VersionDownloadsDirectoryPath = directoryPath;

                        await VersionControlSystem.ReviewRevisionsAsync(mParent.Item, revisionDetails);
                    }
                }

            }
            catch (Exception exception)
            {
                Log.Error(exception, "Error while reviewing versions");
            }
            finally
            {
                // Clearing the flags in finally also runs after an exception, so the refresh in
                // WhenFinishes can enable the command again.
                foreach (var v in versionViewModel)
                {
                    v.IsReviewingVersion = false;
                }
            }
        }

        private void RefreshIsEnabled()
        {
            // For example, with two versions selected and one still being reviewed, the command
            // stays disabled.
            IsEnabled = (mParent.SelectedVersions.Count > 0) &&
                        mParent.SelectedVersions.All(v => !v.IsReviewingVersion) &&
                        mParent.VersionControlSystem.HasPermissionsToDownloadVersionForReview();
        }
    }
}
