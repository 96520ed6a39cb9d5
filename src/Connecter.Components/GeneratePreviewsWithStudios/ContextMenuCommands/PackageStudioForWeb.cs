/*
 * Implements a context-menu command that packages a single studio item. It opens a settings dialog
 * prefilled from the item's file path and, unless the user cancels, asks the generation manager to
 * package the studio. Popup notifications mark the start and end of packaging. If the result has
 * warnings, a question dialog lists them and offers to delete the produced manifest file and
 * package directory. Any exception along the way is logged and shown as an unexpected-error popup
 * instead of propagating.
 */
namespace Connecter.Components.GeneratePreviewsWithStudios.ContextMenuCommands
{
    using Connecter.Model;
    using Connecter.Model.BusinessObjects;
    using Connecter.Model.Items;
    using Connecter.Services;
    using sybelio;
    using sybelio.Diagnostics;
    using sybelio.IO;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;

    internal class PackageStudioForWeb : ItemsContextMenuCommandBase
    {
        private readonly IFileSystem mFileSystem;
        private readonly IMessageDialog mMessageDialog;
        private readonly ISettingsDialog mSettingsDialog;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly IItemPreviewWithStudioGenerationManager mItemPreviewWithStudioGenerationManager;

        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.ManagePreviews;
        
        public PackageStudioForWeb(
            IFileSystem fileSystem,
            IMessageDialog messageDialog,
            ISettingsDialog settingsDialog,
            IPopupNotificationsQueue popupNotificationsQueue,
            IItemPreviewWithStudioGenerationManager itemPreviewWithStudioGenerationManager)
        {
            mFileSystem = fileSystem;
            mMessageDialog = messageDialog;
            mSettingsDialog = settingsDialog;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mItemPreviewWithStudioGenerationManager = itemPreviewWithStudioGenerationManager;
        }

        /// <summary>
        /// Offered only when the context targets a single item, because OnExecute reads
        /// ctx.Target.Item alone; otherwise the command is reported as not available.
        /// </summary>
        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            if (ctx.TargetsSingleItem)
            {
                return CommandStatus.Enabled("Package Studio");
            }
            else
            {
                return CommandStatus.NotAvailable;
            }
        }

        protected async override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            var studioItem = ctx.Target.Item;
            // The same settings instance that is handed to the dialog is later passed to
            // PackageStudioAsync, so the destination directory and studio details used for
            // packaging come from this object, not from settingsDialogResult.
            var initialSettings = PackageStudioSettings.WithDefaults(studioItem.FilePath);

            try
            {
                var settingsDialogResult =
                    await mSettingsDialog.ShowDialogAsync(
                        new SettingsDialogOptions("Package Studio", (IconID)"PreviewStudioIconGeometry", initialSettings)
                        {
                            OKButtonCaption = "SAVE",
                            CancelButtonCaption = "CANCEL"
                        }).ConfigureAwait(continueOnCapturedContext: false);

                // Cancel ends the command quietly: nothing is packaged and no popup is pushed.
                if (settingsDialogResult.UserChoice == DialogUserChoice.Cancel)
                {
                    return;
                }

                mPopupNotificationsQueue.PushNotification("Packaging studio started");

                var packageStudioResult = await mItemPreviewWithStudioGenerationManager
                    .PackageStudioAsync(
                        initialSettings.DestDirectoryPath,
                        studioItem.FilePath,
                        initialSettings).ConfigureAwait(continueOnCapturedContext: false);

                // The finished popup comes after the warnings dialog, so when there are warnings
                // it appears only once the user has answered that dialog.
                if (packageStudioResult.Warnings.Any())
                {
                    await ShowWarningsDialogAsync(packageStudioResult).ConfigureAwait(continueOnCapturedContext: false);
                }

                mPopupNotificationsQueue.PushNotification("Packaging studio finished");
            }
            catch (Exception ex)
            {
                // Reached for failures in the settings dialog, the packaging, the warnings dialog
                // or the deletions; in every such case the finished popup is skipped.
                Log.Error(ex, "Error while packaging studio");
                mPopupNotificationsQueue.PushUnexpectedErrorOccured();
            }
        }

        private async Task ShowWarningsDialogAsync(PackageStudioResult packageStudioResult)
        {
            var dialogResult = await mMessageDialog.ShowQuestionWithWarningAsync(BuildWarningsDialogMessage(packageStudioResult.Warnings), "Delete package", "Cancel").ConfigureAwait(continueOnCapturedContext: false);
            // Only the "Delete package" button (Yes) removes the manifest file and the package
            // root directory; choosing Cancel keeps the package despite the warnings.
            if (dialogResult == MessageDialogResult.Yes)
            {
                mFileSystem.DeleteFile(packageStudioResult.ManifestFilePath, false);
                mFileSystem.DeleteDirectory(packageStudioResult.PackageRootDirectoryPath, false, false);
            }
        }

        private static string BuildWarningsDialogMessage(IEnumerable<string> warnings)
        {
            // For warnings "a" and "b" the text is the header, a blank line, "- a", "- b", a blank
            // line, then "The package may be invalid". The first AppendLine ends the header, and
            // the second one produces the blank line.
            var sb = new StringBuilder("Packaging studio finished with warnings:");

            sb.AppendLine();
            sb.AppendLine();

            foreach(var warn in warnings)
            {
                sb.AppendFormat("- {0}", warn);
                sb.AppendLine();
            }

            sb.AppendLine();
            sb.AppendLine("The package may be invalid");

            return sb.ToString();
        }
    }
}
