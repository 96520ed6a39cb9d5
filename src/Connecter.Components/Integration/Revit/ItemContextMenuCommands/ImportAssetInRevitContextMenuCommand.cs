/*
 * Adds an "Import Asset in Revit" context menu command, enabled while internal features are on and
 * every selected item is a DXF, DWG or SKP file. On execution the selected file paths are
 * collected and the Revit service is asked for its active documents. With one document that
 * document is used; with several, a dialog with one button per project lets the user choose. The
 * paths are then imported into the chosen document's session, with a popup before and after. No
 * active documents gives a notice, no choice does nothing, and any exception produces a generic
 * error popup plus a log entry.
 */
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Log = sybelio.Diagnostics.Log;

namespace Connecter.Components.Integration.Revit.ItemContextMenuCommands
{
    /// <summary>
    /// Command for loading the asset into a project in Revit.
    /// </summary>
    internal class ImportAssetInRevitContextMenuCommand : ItemsContextMenuCommandBase
    {
        private readonly IRevitService mRevitService;
        private readonly IMultiButtonDialog mMultiButtonDialog;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;

        public override string ID
        {
            // The ID is the runtime type name, so a derived class would report its own name.
            get { return GetType().Name; }
        }

        public override double OrderingPriority
        {
            get { return ItemsContextMenuCommandsOrdering.RevitImportAsset; }
        }

        public override ItemsContextMenuCommandType CommandType
        {
            get { return ItemsContextMenuCommandType.ExternalOperations; }
        }

        [ImportingConstructor]
        public ImportAssetInRevitContextMenuCommand(IRevitService revitService,
            IMultiButtonDialog multiButtonDialog,
            IPopupNotificationsQueue popupNotificationsQueue)
        {
            mRevitService = revitService;
            mMultiButtonDialog = multiButtonDialog;
            mPopupNotificationsQueue = popupNotificationsQueue;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            if (!InternalFeaturesState.AreInternalFeaturesEnabled)
            {
                return CommandStatus.NotAvailable;
            }

            // Enumerable.All returns true for an empty sequence, so an empty selection also yields
            // Enabled.
            if (ctx.SelectedItems.All(i => IsAvailableFor(i.Result)))
            {
                return CommandStatus.Enabled("Import Asset in Revit");
            }
            return CommandStatus.NotAvailable;
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // ToArray fixes the paths once, so the count and the import call in ImportAsset see
            // the same set.
            ImportAsset(ctx.SelectedItems.Select(i => i.Result.FilePath).ToArray());
        }

        /// <summary>
        /// Being async void, this method swallows its own exceptions in the catch below; nothing is
        /// returned to OnExecute.
        /// </summary>
        private async void ImportAsset(IEnumerable<FilePath> assetFilePaths)
        {
            try
            {
                GetActiveRevitDocumentsResult result = await mRevitService.GetActiveDocumentsAsync(System.Threading.CancellationToken.None).ConfigureAwait(false);
                if (result.ActiveDocuments.Any())
                {
                    RevitDocumentDetails targetProject = null;

                    // With exactly one active document no dialog is shown.
                    if (result.ActiveDocuments.Count() == 1)
                    {
                        targetProject = result.ActiveDocuments.First();
                    }
                    else
                    {
                        targetProject = await LetUserSelectActiveProjectAsync(result.ActiveDocuments).ConfigureAwait(false);
                    }

                    // Null here means the dialog was closed without a choice or the chosen ID
                    // matched no project; nothing is imported or announced then.
                    if (targetProject != null)
                    {
                        // The same count feeds both notifications; with three selected files, both
                        // report 3.
                        int count = assetFilePaths.Count();
                        string projectName = targetProject.ProjectName;
                        mPopupNotificationsQueue.PushLoadingFamiliesInProjectNotification(projectName, count);
                        await mRevitService.ImportAssetsAsync(assetFilePaths, targetProject.SessionGuid).ConfigureAwait(false);
                        // The "loaded" popup appears only if the import returns without throwing;
                        // otherwise the catch block shows the generic error instead.
                        mPopupNotificationsQueue.PushFamiliesLoadedInProjectNotification(projectName, count);
                    }
                }
                else
                {
                    mPopupNotificationsQueue.PushNotification("There are no active projects");
                }
            }
            catch (Exception ex)
            {
                // Unlike the dump command, the exception message is not shown, only written to the
                // log.
                mPopupNotificationsQueue.PushUnexpectedErrorOccured();
                Log.Error(ex, "Error while loading assets in projects");
            }
        }

        /// <summary>
        /// Returns the project whose button the user clicked, or null when no button was clicked or
        /// no project matches.
        /// </summary>
        private async Task<RevitDocumentDetails> LetUserSelectActiveProjectAsync(IEnumerable<RevitDocumentDetails> activeProjects)
        {
            // Stays null unless one of the button callbacks runs before the dialog completes.
            string selectedInstanceID = null;

            MultiButtonDialogOptions options = new MultiButtonDialogOptions()
            {
                Caption = "Select project",
                CloseOnButtonClick = true,
            };
            foreach (RevitDocumentDetails project in activeProjects)
            {
                // Each callback captures its own loop variable, so clicking a button records that
                // project's session GUID as a string.
                options.AddButton(project.ProjectName, () => selectedInstanceID = project.SessionGuid.ToString());
            }

            await mMultiButtonDialog.ShowDialogAsync(options).ConfigureAwait(false);

            if (selectedInstanceID.IsNotNullOrEmpty())
            {
                // The stored string is turned back into a GUID and compared to each project; if
                // two projects share a session GUID, the first wins.
                return activeProjects.FirstOrDefault(p => p.SessionGuid == selectedInstanceID.ToGuid());
            }

            return null;
        }

        private bool IsAvailableFor(IBaseItem item)
        {
            // All three file-type checks are extension methods on the item; any one of them
            // matching makes the item eligible.
            return item.IsDXFFile() || item.IsDWGFile() || item.IsSKPFile();
        }
    }
}
