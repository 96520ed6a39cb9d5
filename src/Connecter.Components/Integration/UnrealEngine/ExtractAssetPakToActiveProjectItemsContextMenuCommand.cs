/*
 * Adds a context-menu entry that loads the selected package files into an already opened project
 * rather than into a chosen folder. It uses the same availability rule as the folder-based extract
 * command: every selected item must not be flagged missing and must pass IsCuapFile. On execution
 * it gathers the selected file paths. It then builds a new AddPackagesToActiveProjectsAction from
 * the injected dialog, notification queue, message sender and extractor, and awaits it.
 */
namespace Connecter.Components.Integration.UnrealEngine
{
    using Connecter.IO;
    using Connecter.Model;
    using Connecter.Model.BusinessObjects;
    using Connecter.Model.Items;
    using Connecter.Services;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading.Tasks;
    using sybelio.Diagnostics;

    [SuppressMessage("Sonar Code Smell", "S101:Rule \"Types should be named in PascalCase\"")]
    internal class ExtractAssetPakToActiveProjectItemsContextMenuCommand : ItemsContextMenuCommandBase
    {
        public const String CommandID = "UneralEngine_ExtractAssetPakToActiveProject";

        private readonly IMultiButtonDialog mMultiButtonDialog;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly UnrealIntegrationMessageSender mMessageSender;
        private readonly UAssetPackageExtractor mPackageExtractor;

        public override String ID => CommandID;

        /// <summary>
        /// A lower value than the folder-based extract command's 2, which sets how the two entries
        /// are ordered.
        /// </summary>
        public override Double OrderingPriority => 1;

        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.ExternalOperations;

        public ExtractAssetPakToActiveProjectItemsContextMenuCommand(IMultiButtonDialog multiButtonDialog, IPopupNotificationsQueue popupNotificationsQueue,
            UnrealIntegrationMessageSender messageSender, UAssetPackageExtractor packageExtractor)
        {
            mMultiButtonDialog = multiButtonDialog;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mMessageSender = messageSender;
            mPackageExtractor = packageExtractor;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            if(IsAvailableFor(ctx))
            {
                return CommandStatus.Enabled("Load in Opened UE Project");
            }

            return CommandStatus.NotAvailable;
        }

        protected override async void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // The paths are copied into an array before the action is built, so the action gets a
            // fixed list in selection order.
            var packages = ctx.SelectedItems.Select(i => i.Result.FilePath).ToArray();
            // A new action is built for each execution, so no state carries over from one run to
            // the next.
            var action = new AddPackagesToActiveProjectsAction(mMultiButtonDialog, mPopupNotificationsQueue, mMessageSender, 
            mPackageExtractor, new AddPackagesToActiveProjectsActionParams(packages));
            // This method pushes no notifications itself, so any user feedback for the run comes
            // from the action.
            await action.ExecuteAsync().ConfigureAwait(false);
        }

        private Boolean IsAvailableFor(ItemsContextMenuCommandContext ctx)
        {
            // All returns true for an empty selection, so the entry is also enabled when no items
            // are selected.
            return ctx.SelectedItems.All(i => !i.Result.IsFileMissingInFS && i.Result.IsCuapFile());
        }
    }
}
