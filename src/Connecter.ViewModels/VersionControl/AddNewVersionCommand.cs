/*
 * Offers to add the item's current local content as a new version by opening the add-new-version
 * dialog through the parent's presenter service, with no navigation options. Visibility is decided
 * once, at construction, from the add-versions permission. Enablement is recomputed on each
 * property refresh from three things: the parent's current content view model, that same
 * permission and the content's file status.
 */
using System;
using Connecter.Model.Items;
using Connecter.UI.Items;

namespace Connecter.ViewModels.VersionControl
{
    internal class AddNewVersionCommand : ViewModelCommand
    {
        private readonly VersionControlVersionHistoryViewModel mParent;

        private IVersionControlSystem VersionControlSystem
        {
            get
            {
                return mParent.VersionControlSystem;
            }
        }

        public AddNewVersionCommand(VersionControlVersionHistoryViewModel parent) : base("Add to Version Control", false)
        {
            this.mParent = parent;
            this.mTooltip = "Add the current local content as a new version";
            // Only the constructor sets visibility, and later refreshes change only IsEnabled, so
            // a permission change after construction does not show or hide the command.
            this.mIsVisible = this.VersionControlSystem.HasPermissionsToAddVersions();
        }

        protected override void OnRefreshProperties()
        {
            base.OnRefreshProperties();
            RefreshIsEnabled();
        }

        protected override void Execute()
        {
            mParent.AddNewVersionDialogPresenterService.ShowForAddNewVersionAsync(mParent.Item, AddNewVersionDialogNavigationOptions.None);
        }

        private void RefreshIsEnabled()
        {
            // The null check comes first, and && short-circuits, so FileContentStatus is never
            // read on a missing content view model; with no current content the command is simply
            // disabled.
            this.IsEnabled = mParent.CurrentContentViewModel != null
                                && mParent.VersionControlSystem.HasPermissionsToAddVersions()
                                && IsEnabledForStatus(mParent.CurrentContentViewModel.FileContentStatus);
        }

        /// <summary>
        /// Present (versioned or not) and missing content may be added as a new version; any value
        /// added to the enum later falls to false.
        /// </summary>
        private bool IsEnabledForStatus(FileContentStatus fileContentStatus)
        {
            switch (fileContentStatus)
            {
                case FileContentStatus.NotVersioned:
                case FileContentStatus.LatestVersion:
                case FileContentStatus.OlderVersion:
                case FileContentStatus.ContentModified:
                case FileContentStatus.MissingContent:
                    return true;
                default:
                    return false;
            }
        }
    }
}
