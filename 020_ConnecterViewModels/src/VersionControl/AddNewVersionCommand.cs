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
            // Visibility is decided once here from permissions; later refreshes only change
            // IsEnabled.
            this.mIsVisible = this.VersionControlSystem.HasPermissionsToAddVersions();
        }

        protected override void OnRefreshProperties()
        {
            base.OnRefreshProperties();
            RefreshIsEnabled();
        }

        protected override void Execute()
        {
            // The returned task is not awaited, so failures inside the dialog service do not
            // surface here.
            mParent.AddNewVersionDialogPresenterService.ShowForAddNewVersionAsync(mParent.Item, AddNewVersionDialogNavigationOptions.FromImportedFilesOnly);
        }

        private void RefreshIsEnabled()
        {
            // The null check must come first because the status check dereferences
            // CurrentContentViewModel.
            this.IsEnabled = mParent.CurrentContentViewModel != null
                                && mParent.VersionControlSystem.HasPermissionsToAddVersions()
                                && IsEnabledForStatus(mParent.CurrentContentViewModel.FileContentStatus);
        }

        /// <summary>
        /// Only Loaded and Missing content may be added as a new version; every other status,
        /// including values added to the enum later, falls to false.
        /// </summary>
        private bool IsEnabledForStatus(FileContentStatus fileContentStatus)
        {
            switch (fileContentStatus)
            {
                case FileContentStatus.Loaded:
                case FileContentStatus.Missing:
                    return true;
                case FileContentStatus.Unknown:
                case FileContentStatus.Processing:
                case FileContentStatus.Warning:
                    return false;
                default:
                    return false;
            }
        }
    }
}
