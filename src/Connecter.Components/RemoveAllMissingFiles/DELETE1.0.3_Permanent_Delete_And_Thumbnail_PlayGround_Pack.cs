/*
 * Adds a "Remove missing files" tool that, after the user confirms, uncatalogues every missing
 * item from every folder in the background. A loading dialog tracks the work: it is created before
 * the work starts, closed when the work finishes or fails, and shown only after a delay.
 */
#region Using Directives
using Connecter.Extensibility;
using Connecter.Model;
using System;
using System.ComponentModel.Composition;
#endregion Using Directives

namespace Connecter.Components.RemoveAllMissingFiles
{
  #region RemoveAllMissingFilesTool
  /// <summary>
  /// Exported through MEF as an IToolPlugin; NonShared gives each import its own instance.
  /// </summary>
  [Export(typeof(IToolPlugin))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  class RemoveAllMissingFilesTool : ToolPluginBase
  {
    #region Fields

    private readonly IItemsManager mItemsManager;
    private readonly Services.IMessageDialog mMessageDialog;
    private readonly Services.ILoadingDialogPresenterService mLoadingDialogPresenterService;

    #endregion

    #region Constructors

    [ImportingConstructor]
    public RemoveAllMissingFilesTool(IItemsManager itemsManager, Services.IMessageDialog messageDialog, Services.ILoadingDialogPresenterService loadingDialogPresenterService)
      : base("Remove missing files", ToolPluginAvailability.General, 50)
    {
      mItemsManager = itemsManager;
      mMessageDialog = messageDialog;
      mLoadingDialogPresenterService = loadingDialogPresenterService;
    }

    #endregion

    #region IToolPlugin implementation

    public override void Run()
    {
      var result = mMessageDialog.ShowQuestion("This will remove ALL missing files from ALL folders in Connecter", "Remove", "Don't remove");

      // Button2 is "Don't remove"; any other result continues with the removal.
      if (result == Services.MessageDialogResult.Button2) return;

      // The dialog is created before the work starts so that both callbacks below can close it.
      var loadingDialog = mLoadingDialogPresenterService.CreateLoadingDialog("Removing files...");
      mItemsManager.UncatalogueAllMissingItemsAsync().CaptureContext()
        .OnError(ex => 
        {
          // On failure the exception is logged, and the dialog shows an error message instead of
          // simply closing.
          sybelio.Diagnostics.Log.Error(ex, "Error while removing all missing files");
          loadingDialog.StopLoading("Could not remove missing files.\nSomething went very wrong..."); 
        })
        .WhenDone(() => 
        {
          loadingDialog.StopLoading(); 
        });
      // This is called after the work is started, and the display waits one second.
      loadingDialog.ShowDialogWithDelay(TimeSpan.FromSeconds(1));
    }

    #endregion
  }
  #endregion RemoveAllMissingFilesTool
}
