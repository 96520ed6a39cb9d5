/*
 * Replaces the item's current local content with its latest versioned content by handing the work
 * to the parent's current content view model. The command is enabled only when that view model
 * exists, update permission is granted and the content status allows an update. Visibility is
 * decided once at construction from the same permission.
 */
using System;

using sybelio.Diagnostics;

using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;

namespace Connecter.ViewModels.VersionControl
{
    internal class UpdateToLatestVersionCommand : ViewModelCommand
    {
        private readonly VersionControlVersionHistoryViewModel mParent;

        private IVersionControlSystem VersionControlSystem
        {
            get { return mParent.VersionControlSystem; }
        }

        public UpdateToLatestVersionCommand(VersionControlVersionHistoryViewModel parent)
            : base("Update to the Latest Version", false)
        {
            mParent = parent;

            mTooltip = "Replace the current local content with the latest versioned content";
            mIsVisible = VersionControlSystem.HasPermissionsToUpdateToLatetsVersion();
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
                // The update itself is carried out by the current content view model; this command
                // only starts it and logs any failure.
                await mParent.CurrentContentViewModel.UpdateToLatestVersionAsync();
            }
            catch (Exception exception)
            {
                System.Threading.Tasks.Task.Run(() => Log.Error(exception, "Error while opeing dialog"));
            }
        }

        private void RefreshIsEnabled()
        {
            // The null check comes first so that FileContentStatus is never read from a missing
            // view model.
            IsEnabled = (mParent.CurrentContentViewModel != null) &&
                        mParent.VersionControlSystem.HasPermissionsToUpdateToLatetsVersion() &&
                        IsEnabledForStatus(mParent.Item, mParent.CurrentContentViewModel.FileContentStatus);
        }

        private bool IsEnabledForStatus(IBaseItem item, FileContentStatus fileContentStatus)
        {
            switch (fileContentStatus)
            {
                // Content already at the latest version can still be updated only when the item
                // has versions.
                case FileContentStatus.LatestVersion:
                    return item.HasVersions();
                // For example, an OlderVersion status enables the command whether or not the item
                // has versions.
                case FileContentStatus.OlderVersion:
                case FileContentStatus.MissingContent:
                case FileContentStatus.ContentModified:
                    return true;
                // Content that is not versioned, and any status not listed, keep the command
                // disabled.
                case FileContentStatus.NotVersioned:
                    return false;

                default: return false;
            }
        }
    }
}
