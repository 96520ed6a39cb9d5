/*
 * Gates an optional tag-export tool behind an activation flag that is stored per workspace, and
 * sets it up at application startup. When the active workspace is a hosted teamwork one,
 * ExecuteAsync loads the settings for that workspace on a background task. If the tool is already
 * activated, it registers the export context-menu command and the tool plugin. Otherwise it
 * registers a keyboard handler that opens a key-entry dialog. Typing the matching key sets the
 * activated flag, registers the exporter and confirms. The settings object is created in the
 * constructor and is initialized with the workspace before its flag is read.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Connecter.Extensibility;
using Connecter.Input;
using Connecter.Model;
using Connecter.Model.Tags;
using Connecter.Services;
using Connecter.Teamwork;
using sybelio.Diagnostics;
using sybelio.IO;
using Key = System.Windows.Input.Key;
using ModifierKeys = System.Windows.Input.ModifierKeys;

namespace Connecter.Components.TagsExporter {
  /// <summary>
  /// Exported to MEF as a startup action. NonShared gives each importer its own instance, so the
  /// settings object and registrations made here belong to that instance alone.
  /// </summary>
  [Export(typeof(IStartupAction))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  internal class TagsExporterStartupAction : IStartupAction, IOrderable {

    #region constants
    /// <summary>
    /// Compared by ordinal string equality with the text typed in the key dialog. Any other text,
    /// including a difference only in letter case, leads to the invalid-key error.
    /// </summary>
    private const string ActivationKey = "57a7420191bf4484b7437ccfd5e52340";
    #endregion

    #region fields
    private readonly IFileSystem mFileSystem;
    private readonly IItemsManager mItemsManager;
    private readonly IMessageDialog mMessageDialog;
    private readonly IKeyboardService mKeyboardService;
    private readonly ITextInputDialog mTextInputDialog;
    private readonly IMultiButtonDialog mMultiButtonDialog;
    private readonly IFileBrowserDialog mFileBrowserDialog;
    private readonly IRootTagsContainer mRootTagsContainer;
    private readonly IToolPluginsService mToolPluginsService;
    private readonly ITeamworkModuleState mTeamworkModuleState;
    private readonly ICurrentStateService mCurrentStateService;
    private readonly ITagsContextMenuService mTagsContextMenuService;
    private readonly ILoadingDialogPresenterService mLoadingDialogPresenter;
    /// <summary>
    /// Built here rather than imported. It holds the activated flag and the key combination for the
    /// workspace passed to Initialize.
    /// </summary>
    private readonly TagsExporterSettings mTagsExporterSettings;
    #endregion

    #region constructors
    /// <summary>
    /// MEF supplies every parameter. The shared-settings provider factory is only handed on to the
    /// settings object and is not kept as a field.
    /// </summary>
    [ImportingConstructor]
    public TagsExporterStartupAction(IFileSystem fileSystem,
                                     IItemsManager itemsManager,
                                     IMessageDialog messageDialog,
                                     IKeyboardService keyboardService,
                                     ITextInputDialog textInputDialog,
                                     IMultiButtonDialog multiButtonDialog,
                                     IFileBrowserDialog fileBrowserDialog,
                                     IRootTagsContainer rootTagsContainer,
                                     IToolPluginsService toolPluginsService,
                                     ICurrentStateService currentStateService,
                                     ITeamworkModuleState teamworkModuleState,
                                     ITagsContextMenuService tagsContextMenuService,
                                     ILoadingDialogPresenterService loadingDialogPresenter,
                                     IHostedTeamworkSharedSettingsProviderFactory hostedTeamworkSharedSettingsProviderFactory) {

      mFileSystem = fileSystem;
      mItemsManager = itemsManager;
      mMessageDialog = messageDialog;
      mKeyboardService = keyboardService;
      mTextInputDialog = textInputDialog;
      mMultiButtonDialog = multiButtonDialog;
      mFileBrowserDialog = fileBrowserDialog;
      mRootTagsContainer = rootTagsContainer;
      mCurrentStateService = currentStateService;
      mTeamworkModuleState = teamworkModuleState;
      mToolPluginsService = toolPluginsService;
      mTagsContextMenuService = tagsContextMenuService;
      mLoadingDialogPresenter = loadingDialogPresenter;
      mTagsExporterSettings = new TagsExporterSettings(hostedTeamworkSharedSettingsProviderFactory);
    }
    #endregion

    #region properties
    /// <summary>
    /// Reports the largest possible double as this action's priority. Where that places it among
    /// other startup actions depends on how the IOrderable consumer sorts.
    /// </summary>
    public double OrderingPriority {
      get { return double.MaxValue; }
    }
    #endregion

    #region methods
    /// <summary>
    /// Returns an already-completed task straight away, so startup does not wait for settings
    /// loading or registration. That work runs on the thread pool, and its exceptions are only
    /// logged. When there is no active workspace or it is not hosted teamwork, nothing is
    /// registered.
    /// </summary>
    public Task ExecuteAsync() {
      if (mTeamworkModuleState.ActiveWorkspace != null &&
          mTeamworkModuleState.ActiveWorkspace.WorkspaceType == WorkspaceType.HostedTeamwork) {

        Task.Run(async () => {
          try {
            // The as-cast yields null if the workspace object does not implement
            // IHostedTeamworkWorkspace, and that null is then passed to Initialize.
            var workspace = mTeamworkModuleState.ActiveWorkspace as IHostedTeamworkWorkspace;

            mTagsExporterSettings.Initialize(workspace);

            // Activation state comes from the settings just initialized, so this check must follow
            // Initialize.
            if (mTagsExporterSettings.IsActivated) {
              RegisterExporter();
            } else {
              // Until the tool is activated, this key combination is its only entry point, and it
              // opens the key-entry dialog.
              await mKeyboardService.RegisterHandlerAsync(mTagsExporterSettings.KeyCombination,
                                                          ShowActivateToolDialog)
                                    .ConfigureAwait(false);
            }
          } catch (Exception ex) {
            Log.Error(ex,
                      "Error while intializing {0} tool",
                      GetType()
                        .Name);
          }
        });
      }

      return Task.FromResult(true);
    }

    /// <summary>
    /// Adds the export command to the tags context menu and the Export Tags entry to the tools
    /// list. Both are built from the same services this class holds. The returned tasks are not
    /// awaited, so registration may still be running when this method returns.
    /// </summary>
    private void RegisterExporter() {
      mTagsContextMenuService.RegisterCommandAsync(new ExportTagsTagsContextMenuCommand(mFileSystem,
                                                                                        mItemsManager,
                                                                                        mFileBrowserDialog,
                                                                                        mLoadingDialogPresenter));

      mToolPluginsService.RegisterPluginAsync(new TagsExporterToolPlugin(mFileSystem,
                                                                         mItemsManager,
                                                                         mMessageDialog,
                                                                         mMultiButtonDialog,
                                                                         mFileBrowserDialog,
                                                                         mRootTagsContainer,
                                                                         mCurrentStateService,
                                                                         mLoadingDialogPresenter));
    }

    private void UnregisterExporter() {
    }

    /// <summary>
    /// Declared async void so it matches the keyboard-handler callback passed to
    /// RegisterHandlerAsync and UnregisterHandlerAsync.
    /// </summary>
    private async void ShowActivateToolDialog() {
      var result = await mTextInputDialog.ShowDialogAsync("Enter key")
                                         .ConfigureAwait(false);

      // Any choice other than Ok ends the method without a message.
      if (result.UserChoice == DialogUserChoice.Ok) {
        // A null Text compares unequal, so an empty submission also shows the invalid-key error.
        if (string.Equals(ActivationKey, result.Text)) {
          ActivateTool();
        } else {
          mMessageDialog.ShowErrorAsync("Invalid key");
        }
      }
    }

    /// <summary>
    /// Asks a Yes/No/Cancel question. Only Yes clears the activation, while No and Cancel leave it
    /// as it was.
    /// </summary>
    private async void ShowADeactivateToolDialog() {
      var result = await mMessageDialog.ShowQuestionAsync(string.Format("Deactivate {0} tool?",
                                                                        "Export Tags"),
                                                          yesButtonCaption: "Yes",
                                                          noButtonCaption: "No",
                                                          showCancel: true,
                                                          cancelButtonCaption: "Cancel")
                                       .ConfigureAwait(false);

      if (result == MessageDialogResult.Yes) {
        DeactivateActivateTool();
      }
    }

    /// <summary>
    /// The flag is set first. Registration, the confirmation and removal of the Ctrl+Shift+F1
    /// handler happen only when setting it does not throw. After a failure the error is shown and
    /// the handler stays registered, so the user can try again.
    /// </summary>
    private void ActivateTool() {
      var failed = false;

      try {
        mTagsExporterSettings.IsActivated = true;
      } catch (Exception ex) {
        Log.Error(ex, "Error while activating tool");
        mMessageDialog.ShowErrorAsync("Sorry.. There was an error activating this tool.\n\nPlease try again");
        failed = true;
      }

      if (!failed) {
        RegisterExporter();

        mMessageDialog.ShowInfoAsync("Activation successful");

        mKeyboardService.UnregisterHandlerAsync(Key.F1,
                                                ModifierKeys.Control | ModifierKeys.Shift,
                                                ShowActivateToolDialog);
      }
    }

    /// <summary>
    /// Follows the same pattern as ActivateTool: the flag is cleared first, and the later steps run
    /// only if that does not throw. The success message tells the user a restart is needed for the
    /// change to take effect.
    /// </summary>
    private void DeactivateActivateTool() {
      var failed = false;
      try {
        mTagsExporterSettings.IsActivated = false;
      } catch (Exception ex) {
        Log.Error(ex, "Error while deactivating tool");
        mMessageDialog.ShowErrorAsync("Sorry.. There was an error deactivating this tool.\n\nPlease try again");
        failed = true;
      }

      if (!failed) {
        UnregisterExporter();

        mMessageDialog.ShowInfoAsync("Deactivation successful\nRestart Connecter for the changes to take effect");
      }
    }
    #endregion
  }
}
