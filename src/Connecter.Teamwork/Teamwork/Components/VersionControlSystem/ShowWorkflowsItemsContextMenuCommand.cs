/*
 * Context-menu command that opens workflow views for versioned items. GetStatus offers it only
 * when every selected item has versions and its file exists on disk. OnExecute first checks
 * workflow or comment permissions. A single target goes through a content-status check that either
 * opens the per-version workflow view or shows a warning. Multiple targets go straight to the
 * multi-version presenter with all non-missing items. Presenter and dialog calls are started
 * without being awaited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.UI.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class ShowWorkflowsItemsContextMenuCommand : VCSItemsContextMenuCommandBase
    {
        private readonly IMessageDialog mMessageDialog;
        private readonly IVersionControlSystem mVersionControlSystem;
        private readonly IVersionWorkflowsPresenterService mVersionWorkflowsPresenterService;
        private readonly IWorkflowsOnMultipleVersionsPresenterService mWorkflowsOnMultipleVersionsPresenterService;

        /// <summary>
        /// Menu placement value; the version history command uses 120.
        /// </summary>
        public override double OrderingPriority => 110;

        public ShowWorkflowsItemsContextMenuCommand(IMessageDialog messageDialog, IVersionControlSystem versionControlSystem, IVersionWorkflowsPresenterService versionWorkflowsPresenterService, IWorkflowsOnMultipleVersionsPresenterService workflowsOnMultipleVersionsPresenterService)
        {
            mMessageDialog = messageDialog;
            mVersionControlSystem = versionControlSystem;
            mVersionWorkflowsPresenterService = versionWorkflowsPresenterService;
            mWorkflowsOnMultipleVersionsPresenterService = workflowsOnMultipleVersionsPresenterService;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            if (IsAvailable(ctx))
                return CommandStatus.Enabled("Workflows");

            return CommandStatus.NotAvailable;
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // Without these permissions no view opens, and only the insufficient-permissions
            // dialog is shown.
            if (mVersionControlSystem.HasPermissionsForWorkflowsOrComments())
            {
                if (ctx.TargetsSingleItem)
                {
                    ShowWorkflows(ctx.Target.Item);
                }
                else
                {
                    // A multi-selection skips the per-item content-status check that a single item
                    // gets.
                    var items = ctx.GetAllNonMissingItems();
                    ShowWorkflows(items);
                }
            }
            else
            {
                mMessageDialog.ShowInsufficientPermissionsAync();
            }
        }

        private bool IsAvailable(ItemsContextMenuCommandContext ctx)
        {
            // All() returns true for an empty selection, so the command is enabled when nothing is
            // selected.
            return ctx.SelectedItems.All(r => r.Result.HasVersions() && ! r.Result.IsFileMissingInFS);
        }

        /// <summary>
        /// Because this is async void, the caller cannot await it, and an exception escaping here
        /// would not reach OnExecute; the catch below logs it and shows an error dialog instead.
        /// </summary>
        private async void ShowWorkflows(IBaseItem item)
        {
            try
            {
                // ConfigureAwait(false) means the dialog and presenter calls that follow may run
                // off the calling thread.
                var versionFileContentStatusResult = await mVersionControlSystem.GetFileContentStatusForItemAsync(item).ConfigureAwait(false);

                // Only LatestVersion and OlderVersion open the workflow view, using the version
                // that the status check returned. The other listed statuses show a warning, and
                // any status not listed does nothing.
                switch (versionFileContentStatusResult.Status)
                {
                    case FileContentStatus.NotVersioned:
                        mMessageDialog.ShowWarnAsync("The asset is not versioned", "OK");
                        break;
                    case FileContentStatus.LatestVersion:
                    case FileContentStatus.OlderVersion:
                        mVersionWorkflowsPresenterService.ShowAsync(item, versionFileContentStatusResult.Version);
                        break;
                    case FileContentStatus.ContentModified:
                        mMessageDialog.ShowWarnAsync("The content of the asset is not versioned", "OK");
                        break;
                    case FileContentStatus.MissingContent:
                        mMessageDialog.ShowWarnAsync("The content of the asset is missing", "OK");
                        break;
                }
            }
            catch (Exception ex)
            {
                sybelio.Diagnostics.Log.Error(ex, "Error while showing workflows");
                mMessageDialog.ShowErrorAsync("Unexpected error occured");
            }
        }

        private void ShowWorkflows(IEnumerable<IBaseItem> items)
        {
            mWorkflowsOnMultipleVersionsPresenterService.ShowAsync(items);
        }
    }
}
