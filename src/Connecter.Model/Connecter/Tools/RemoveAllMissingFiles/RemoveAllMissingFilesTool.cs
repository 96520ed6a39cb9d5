/*
 * Asks the user to confirm, then starts the asynchronous uncataloguing of every missing item and
 * reports the outcome through a loading dialog. The error and completion handlers that stop the
 * dialog are attached to the task before the dialog is shown, and the dialog is shown with a
 * one-second delay. The tool is exported as an IToolPlugin with a non-shared creation policy, so
 * each import gets its own instance. The base constructor limits it to items-list mode.
 */
using System;
using System.ComponentModel.Composition;
using sybelio.Diagnostics;
using Connecter.DataAccess;
using Connecter.Extensibility;
using Connecter.Model;
using Connecter.Services;

namespace Connecter.Tools.RemoveAllMissingFiles
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IToolPlugin))]
    class RemoveAllMissingFilesTool : ToolPluginBase
    {
        #region Fields

        readonly IItemsManager                  mItemsManager;
        readonly IMessageDialog                 mMessageDialog;
        readonly ILoadingDialogPresenterService mLoadingDialogPresenterService;

        #endregion Fields

        #region Constructor(s)
        /// <summary>
        /// Dependencies are supplied by composition; the base call fixes the tool's display name,
        /// its availability and its place in the tools ordering.
        /// </summary>
        [ImportingConstructor]
        public RemoveAllMissingFilesTool(IItemsManager itemsManager, IMessageDialog messageDialog, ILoadingDialogPresenterService loadingDialogPresenterService)
            : base("Remove missing files", ToolPluginAvailability.ItemsListModeOnly, ToolsOrdering.RemoveAllMissingFilesTool)
        {
            mItemsManager                  = itemsManager;
            mMessageDialog                 = messageDialog;
            mLoadingDialogPresenterService = loadingDialogPresenterService;
        }
        #endregion Constructor(s)

        public override void Run()
        {
            // 1) confirm action
            var userResult = mMessageDialog.ShowQuestion("This will remove ALL missing files from ALL folders in Connecter",
                                                         "Remove",
                                                         "Don't remove");

            // Only the second button cancels; any other result, including the first button, goes
            // on with the removal.
            if (userResult == MessageDialogResult.Second)
                return;
            else
            {
                // 2) show loading dialog
                var loadingDialog = mLoadingDialogPresenterService.CreateLoadingDialog("Removing files...", false);

                // 3) uncatalogue all missing items
                mItemsManager.UncatalogueAllMissingItemsAsync()
                                                    .CaptureContext()
                                                    .OnError(ex =>
                                                            {
                                                                Log.Error(ex, "Error while removing all missing files");

                                                                // The failure is logged and the dialog is stopped
                                                                // with an error message; on success, WhenDone calls
                                                                // StopLoading instead.
                                                                loadingDialog.StopLoading("Could not remove missing files.\nSomething went very wrong...");
                                                            })
                                                    .WhenDone(loadingDialog.StopLoading);

                // 4) show loading dialog with delay

                loadingDialog.ShowDialogWithDelay(TimeSpan.FromSeconds(1));
            }
        }
    }
}
