/*
 * Opens the variants of the one selected version through the parent's presenter service, passing
 * the item, the version and its details. Visibility is fixed at construction: it is on if the user
 * may either add variants or download a variant for review. Enablement is recomputed on each
 * refresh and needs one selected version with at least one variant, plus permission to add
 * versions.
 */
using System;
using System.Linq;
using Connecter.Model.Items;
using Connecter.UI.Items;

namespace Connecter.ViewModels.VersionControl
{
    internal class ViewVariantsCommand : ViewModelCommand
    {
        private readonly VersionControlVersionHistoryViewModel mParent;

        private IVersionControlSystem VersionControlSystem
        {
            get
            {
                return mParent.VersionControlSystem;
            }
        }

        public ViewVariantsCommand(VersionControlVersionHistoryViewModel parent) : base("Variants", false)
        {
            this.mParent = parent;
            this.mTooltip = "Variants";
            this.mIsVisible = (VersionControlSystem.HasPermissionsToAddVariants() || VersionControlSystem.HasPermissionsToDownloadVariantForReview());
        }

        protected override void OnRefreshProperties()
        {
            base.OnRefreshProperties();
            RefreshIsEnabled();
        }

        protected override void Execute()
        {
            var selectedVersion = mParent.SelectedVersions.First();
            mParent.VersionVariantsPresenterService.ShowAsync(mParent.Item, selectedVersion.Version, selectedVersion.VersionDetails);
        }

        private void RefreshIsEnabled()
        {
            // The Count check short-circuits before First(), so with no selection First() is never
            // called here.
            this.IsEnabled = (mParent.SelectedVersions.Count == 1)
                                && (mParent.SelectedVersions.First().VariantsCount > 0)
                                && mParent.VersionControlSystem.HasPermissionsToAddVersions();
        }
    }
}
