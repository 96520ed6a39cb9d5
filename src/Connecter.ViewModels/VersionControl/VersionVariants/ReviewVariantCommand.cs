/*
 * Downloads the selected variants' content for local review through the version control system,
 * marking each variant as reviewing while this runs. If the system reports the downloads directory
 * as unset or missing, the user picks a folder, which is stored on the system before one retry.
 * The per-variant reviewing flags drive the enabled state, so the command stays disabled while any
 * selected variant is under review.
 */
using System.Linq;
using Connecter.Model.Items;
using sybelio.Diagnostics;
using Connecter.UI.Items;
using Connecter.Services;

namespace Connecter.ViewModels.VersionControl.VersionVariants
{
    internal class ReviewVariantCommand : ViewModelCommand
    {
        private readonly VersionVariantsWindowViewModel mParent;

        #region - Constructor -

        public ReviewVariantCommand(VersionVariantsWindowViewModel parent) : base("Review", false)
        {
            mParent     = parent;
            this.Tooltip   = "Download locally versioned content to review";
            this.IsVisible = VersionControlSystem.HasPermissionsToDownloadVariantForReview();
        }

        #endregion

        #region - Overrides and Event Handlers -

        #region - IRefreshable -

        protected override void OnRefreshProperties()
        {
            base.OnRefreshProperties();
            RefreshIsEnabled();
        }

        #endregion

        protected override void Execute()
        {
            // An async method runs synchronously up to its first await, so the flags are already
            // set when the immediate refresh runs. With two variants selected, both read as
            // reviewing, and the command stays disabled until the completion callback refreshes
            // again.
            ReviewVariantsAsync().CaptureContext().WhenFinishes(() => RefreshIsEnabled());
            RefreshIsEnabled();
        }

        private async System.Threading.Tasks.Task ReviewVariantsAsync()
        {
            // This snapshot keeps the flagged, reviewed and unflagged variants the same, even if
            // the selection changes during an await.
            VariantViewModel[] variantViewModles = SelectedVariants.ToArray();
            try
            {
                foreach (VariantViewModel variantViewModle in variantViewModles)
                {
                    variantViewModle.IsReviewingVariant = true;
                }

                try
                {
                    var variants = variantViewModles.Select(vm => vm.Variant).ToArray();
                    var result   = await VersionControlSystem.ReviewRevisionsAsync(mParent.Item, variants);

                    if (result.Status == Model.Items.ReviewVersionsStatus.VersionDownloadsDirectoryNotSet || result.Status == Model.Items.ReviewVersionsStatus.VersionDownloadsDirectoryMissing)
                    {
                        var folderPath = await FolderBrowserDialog.BrowseForFolderAsync("Select folder");
                        // A cancelled or empty choice leaves the directory unchanged and skips the
                        // retry.
                        if (folderPath.IsNotNullOrEmpty())
                        {
                            VersionControlSystem.VersionDownloadsDirectoryPath = folderPath;

                            await VersionControlSystem.ReviewRevisionsAsync(mParent.Item, variants);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Failures, including those from the folder dialog, are logged rather than
                    // rethrown. The outer finally still clears the flags.
                    Log.Error(ex, "Error while reviewing revisions");
                }
            }
            finally
            {
                foreach (VariantViewModel variantViewModle in variantViewModles)
                {
                    variantViewModle.IsReviewingVariant = false;
                }
            }
        }

        #endregion

        #region - Private -

        private Services.IFolderBrowserDialog           FolderBrowserDialog     { get { return mParent.FolderBrowserDialog;     } }
        private Model.Items.IVersionControlSystem       VersionControlSystem    { get { return mParent.VersionControlSystem;    } }
        private System.Collections.Generic.IReadOnlyList<VariantViewModel> SelectedVariants        { get { return mParent.SelectedVariants;        } }

        private void RefreshIsEnabled()
        {
            this.IsEnabled = this.SelectedVariants.Count > 0 && this.SelectedVariants.All(v => !v.IsReviewingVariant);
        }

        #endregion
    }
}
