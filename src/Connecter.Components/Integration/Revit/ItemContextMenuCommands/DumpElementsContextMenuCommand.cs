/*
 * Adds a context menu command for dumping Revit elements, offered only while internal features are
 * enabled and exactly one RFA or RVT item is targeted. On execution it creates a fresh settings
 * object and shows it in a settings dialog. If the user confirms with OK, that same instance is
 * passed to the Revit service's dump call. Any exception is logged on a background task and shown
 * to the user as an error popup containing the exception message.
 */
using Connecter.Model;
using Connecter.Model.Items;
using Connecter.Services;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Log = sybelio.Diagnostics.Log;

namespace Connecter.Components.Integration.Revit.ItemContextMenuCommands
{
    internal class DumpElementsContextMenuCommand : ItemsContextMenuCommandBase
    {
        private const string Title = "(DEV) Dump Revit Elements";
        private readonly IRevitService mRevitService;
        private readonly ISettingsDialog mSettingsDialog;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;

        public override ItemsContextMenuCommandType CommandType
        {
            get
            {
                return ItemsContextMenuCommandType.ExternalOperations;
            }
        }

        [ImportingConstructor]
        public DumpElementsContextMenuCommand(IRevitService revitService, ISettingsDialog settingsDialog, IPopupNotificationsQueue popupNotificationsQueue)
        {
            mRevitService = revitService;
            mSettingsDialog = settingsDialog;
            mPopupNotificationsQueue = popupNotificationsQueue;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // The internal-features gate is checked first, so when it is off the item target is
            // never inspected.
            if (!InternalFeaturesState.AreInternalFeaturesEnabled)
            {
                return CommandStatus.NotAvailable;
            }

            // A multi-selection is rejected here even if every item is an RFA or RVT file.
            if (ctx.TargetsSingleItem && ctx.Target.Item.IsRfaOrRvtFile())
            {
                return CommandStatus.Enabled(Title);
            }
            return CommandStatus.NotAvailable;
        }

        /// <summary>
        /// Because the method is async void, the caller cannot observe its exceptions, so the whole
        /// body sits inside this try/catch.
        /// </summary>
        protected override async void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            try
            {
                DumpRevitElementsSettings dumpRvtElementsSettings = new DumpRevitElementsSettings();

                // ConfigureAwait(false) lets the rest of the method resume on a thread-pool thread
                // instead of the caller's context.
                SettingsDialogResult choice = await mSettingsDialog.ShowAsync("Revit dump settings", dumpRvtElementsSettings).ConfigureAwait(false);
                // Any choice other than OK ends the command without calling the Revit service.
                if (choice.UserChoice != DialogUserChoice.OK)
                {
                    return;
                }

                await mRevitService.DumpElementsFromDocumentAsync(dumpRvtElementsSettings).ConfigureAwait(false);
            }
            catch(Exception ex)
            {
                // The log write is queued and not awaited, so the popup below is pushed without
                // waiting for logging to finish.
                Task.Run(() => { Log.Error(ex, "Error while dumping elements"); });
                mPopupNotificationsQueue.PushErrorNotification(ex.Message);
            }
        }

    }
}
