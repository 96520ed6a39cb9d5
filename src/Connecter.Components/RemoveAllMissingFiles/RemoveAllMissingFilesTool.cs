/*
 * Adds a tool command that asks the user to confirm, then has the items manager uncatalogue every
 * missing item while a loading dialog is shown. Run creates the dialog before starting the async
 * work so the error and completion callbacks can stop it. It then shows the dialog with a
 * one-second delay.
 */
namespace Connecter.Components.RemoveAllMissingFiles
{
    using Connecter.Extensibility;
    using Connecter.Model;
    using Connecter.Services;
    using sybelio.Diagnostics;
    using System;
    using System.ComponentModel.Composition;

    /// <summary>
    /// Exported through MEF as IToolPlugin; NonShared gives each import its own instance.
    /// </summary>
    [Export(typeof(IToolPlugin))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class RemoveAllMissingFilesTool : ToolPluginBase
    {
        private readonly IItemsManager mItemsManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly ILoadingDialogPresenterService mLoadingDialogPresenterService;

        [ImportingConstructor]
        public RemoveAllMissingFilesTool(
            IItemsManager itemsManager, 
            IMessageDialog messageDialog,
            ILoadingDialogPresenterService loadingDialogPresenterService)
            : base(
                displayname: "Remove missing files",
                availability: PluginAvailability.Enabled, 
                group: ToolPluginGroups.Group4,
                orderingpriority: 10)
        {
            mItemsManager = itemsManager;
            mMessageDialog = messageDialog;
            mLoadingDialogPresenterService = loadingDialogPresenterService;
        }

        public override void Run()
        {
            var result = mMessageDialog.ShowQuestion("This will remove ALL missing files from ALL folders in Connecter", 
                yesButtonCaption: "Remove",
                noButtonCaption: "Don't remove",
                cancelButtonCaption: "Cancel");
            // Only an explicit Yes continues; No and Cancel both return without touching any
            // items.
            if (result != MessageDialogResult.Yes)
            {
                return;
            }

            var dialog = mLoadingDialogPresenterService.CreateLoadingDialog("Removing files...", false);

            mItemsManager.UncatalogueAllMissingItemsAsync()
                .CaptureContext()
                .OnError((Exception ex) =>
                {
                    Log.Error(ex, "Error while removing all missing files");
                    // On failure the dialog stops with an error message, unlike the plain stop in
                    // WhenDone.
                    dialog.StopLoading("Could not remove missing files.\nSomething went very wrong...");
                })
                .WhenDone(() =>
                {
                    dialog.StopLoading();
                });

            dialog.ShowDialogWithDelay(TimeSpan.FromSeconds(1));
        }
    }
}
