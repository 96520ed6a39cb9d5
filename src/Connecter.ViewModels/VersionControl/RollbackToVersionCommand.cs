/*
 * Rolls the parent's item back to a single selected version by making that version's content the
 * newest version, then selects the version the rollback created. The command is enabled only for
 * exactly one selected version that is not the last one, given rollback permission.
 */
using System;
using System.Linq;

using sybelio.Diagnostics;

using Connecter.Model.Items;

namespace Connecter.ViewModels.VersionControl
{
    internal class RollbackToVersionCommand : ViewModelCommand
    {
        private readonly VersionControlVersionHistoryViewModel mParent;

        private IVersionControlSystem VersionControlSystem
        {
            get { return mParent.VersionControlSystem; }
        }

        public RollbackToVersionCommand(VersionControlVersionHistoryViewModel parent)
            : base("Rollback", false)
        {
            mParent = parent;

            mTooltip = "Rollback to a previous version by making its content the newest version";
            mIsVisible = VersionControlSystem.HasPermissionsToRollbackToVersion();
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
                // With nothing selected, First throws and the exception is handled by the catch
                // block below.
                var versionViewModel = mParent.SelectedVersions.First();

                var rollbackResult = await VersionControlSystem.RollbackToVersionAsync(mParent.Item, versionViewModel.VersionDetails, versionViewModel.Description);

                if (rollbackResult.IsSuccessful)
                {
                    // The version selected here is the new one returned by the rollback, not the
                    // older version that was chosen.
                    mParent.SelectVersion(rollbackResult.Version.VersionNumber);
                }
            }
            catch (Exception exception)
            {
                // The error is logged from a thread-pool task, so the handler returns without
                // waiting for the log call.
                System.Threading.Tasks.Task.Run(() => Log.Error(exception, "Error while opeing dialog"));
            }
        }

        private void RefreshIsEnabled()
        {
            // Because && short-circuits, First is called only once the count check has passed.
            IsEnabled = (mParent.SelectedVersions.Count == 1) &&
                        !mParent.SelectedVersions.First().IsLastVersion &&
                        mParent.VersionControlSystem.HasPermissionsToRollbackToVersion();
        }
    }
}
