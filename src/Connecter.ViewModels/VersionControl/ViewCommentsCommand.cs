/*
 * Shows the comments of the one selected version through the parent's activity history presenter
 * service. Execute awaits that call and logs any exception on a separate task rather than letting
 * it leave Execute. Visibility and enablement follow the same rule as the add-comment and
 * add-status commands: internal features on in a debug build, exactly one selected version and
 * permission to add versions.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using sybelio.Diagnostics;
using Connecter.Model.Items;
using Connecter.UI.Items;

namespace Connecter.ViewModels.VersionControl
{
    internal class ViewCommentsCommand : ViewModelCommand
    {
        private const string Name = "Comments";
        private readonly VersionControlVersionHistoryViewModel mParent;

        public ViewCommentsCommand(VersionControlVersionHistoryViewModel parent) : base(Name, false)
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
                // First() returns the only selected version because the enable rule allows exactly
                // one selection.
                var version = mParent.SelectedVersions.First().VersionDetails;
                await mParent.VersionActivityHistoryPresenterService.ShowCommentsAsync(mParent.Item, version);
            }
            catch (Exception ex)
            {
                Task.Run(() => Log.Error(ex, "Error while adding comment"));
            }
        }

        private void RefreshIsEnabled()
        {
            this.IsVisible = InternalFeaturesState.AreInternalFeaturesEnabled && InternalFeaturesState.IsDebugBuild;
            this.IsEnabled = (mParent.SelectedVersions.Count == 1)
                                    && mParent.VersionControlSystem.HasPermissionsToAddVersions();
        }
    }
}
