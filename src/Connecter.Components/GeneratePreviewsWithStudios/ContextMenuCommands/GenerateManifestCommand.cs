/*
 * Defines a context-menu command, always enabled, that asks the user for a folder and then has the
 * studio generation manager build a library manifest for that folder. OnExecute is async void, so
 * the caller does not wait for it, and failures cannot propagate to the caller. A failure in
 * either step is logged and reported through the popup notifications queue instead.
 */
using System;
using sybelio.Diagnostics;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.IO;

namespace Connecter.Components.GeneratePreviewsWithStudios.ContextMenuCommands
{
    internal class GenerateManifestCommand : ItemsContextMenuCommandBase
    {
        // -- Fields --

        private readonly IFolderBrowserDialog mFolderBrowserDialog;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly IItemPreviewWithStudioGenerationManager mItemPreviewWithStudioGenerationManager;

        // -- Properties --

        public override ItemsContextMenuCommandType CommandType
        {
            get { return ItemsContextMenuCommandType.ManagePreviews; }
        }

        // -- Constructor --

        public GenerateManifestCommand(IFolderBrowserDialog folderBrowserDialog, 
            IPopupNotificationsQueue popupNotificationsQueue,
            IItemPreviewWithStudioGenerationManager itemPreviewWithStudioGenerationManager)
        {
            mFolderBrowserDialog = folderBrowserDialog;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mItemPreviewWithStudioGenerationManager = itemPreviewWithStudioGenerationManager;
        }

        // -- Public methods --

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // No check is made on the context, because the manifest is built from a folder the
            // user picks rather than from the selected items.
            return CommandStatus.Enabled("Generate studio library manifest");
        }

        // -- Protected methods --

        protected override async void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            try
            {
                // ConfigureAwait(false) lets the rest of the method continue on any thread once
                // the dialog returns.
                var folderPath = await mFolderBrowserDialog.BrowseForFolderAsync("Select folder").ConfigureAwait(false);
                await mItemPreviewWithStudioGenerationManager.GenerateLibraryManifestAsync(folderPath).ConfigureAwait(false);
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Error while generating library");
                mPopupNotificationsQueue.PushUnexpectedErrorOccured();
            }
        }
    }
}
